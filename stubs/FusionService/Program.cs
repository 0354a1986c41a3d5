// Stand-in for the Evvilix Fusion Service, a Windows service that is not part of this repository.
// It only carries the file version the setup wizard reads; the wizard installs, starts, stops
// and removes it through the service control manager.
namespace Evvilix.Fusion.Service
{
    public static class Program
    {
        public static void Main()
        {
        }
    }
}
