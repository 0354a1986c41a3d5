namespace Evvilix.Fusion.Lib
{
    /// <summary>
    /// The Fusion server settings kept in Config\FusionServer.config.
    /// </summary>
    public class FusionConfiguration
    {
        public string MailServer { get; set; }
        public int? MailServerPort { get; set; }
        public string MailServerUserName { get; set; }
        public string MailServerUserPassword { get; set; }
        public bool? MailServerEnableSsl { get; set; }
    }
}
