/*
 * Entry point that runs ReadingsService under the Windows service control manager.
 */
using System.ServiceProcess;

namespace PelneNoService
{
    static class Program
    {
        static void Main()
        {
            ServiceBase.Run(new ReadingsService());
        }
    }
}
