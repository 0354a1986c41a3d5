using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Evvilix.Installation
{
	/// <summary>
	/// Summary description for BaseControl.
	/// </summary>
	public class BaseControl : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Main stays null until the owning form assigns it. Derived pages use it in Navigate and
		/// in their handlers.
		/// </summary>
		private FormMain _main;

		private string m_strTitle;
		private string	 m_strHeader;
		private string m_strSummary;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public BaseControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		public FormMain Main
		{
			get
			{
				return _main;
			}

			set
			{
				_main = value;
			}
		}

		public string Title
		{
			get
			{
				return m_strTitle;
			}

			set
			{
				m_strTitle = value;
			}
		}

		public string Header
		{
			get
			{
				return m_strHeader;
			}

			set
			{
				m_strHeader = value;
			}
		}

		public string Summary
		{
			get
			{
				return m_strSummary;
			}

			set
			{
				m_strSummary = value;
			}
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		
		/// <summary>
		/// The wizard calls Navigate with the sending page and a state. Overrides do their setup
		/// when the state is Active. The base page does nothing and returns true.
		/// </summary>
		public virtual bool Navigate(object sender, ControlState state)
		{
			return true;
		}

		/// <summary>
		/// Returns Name. Smtp_Config compares sender.ToString() with page names such as
		/// "Upgrade_Summary", so renaming a page changes that routing.
		/// </summary>
		public override string ToString()
		{
			return this.Name;
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			// 
			// BaseControl
			// 
			BackColor = System.Drawing.SystemColors.Control;
			Location = new System.Drawing.Point(0, 72);
			Name = "BaseControl";
			Size = new System.Drawing.Size(480, 250);
		}
		#endregion
	}
}
