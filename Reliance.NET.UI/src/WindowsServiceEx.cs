/*
 * Manages the local print and service setup through the Windows service controller and WMI
 * (System.Management). One method sends a custom control command to a service looked up by display
 * name. Another deletes matching local printers after purging their queues. A third reads
 * print-driver and port-driver versions off the calling thread. The three methods share no state
 * apart from the class logger, and they can be called in any order.
 */
using ZenvoVo.Core.Logging;
using System;
using System.Linq;
using System.ServiceProcess;
using System.Threading.Tasks;
using static ZenvoVo.Core.Extensions;
using System.Printing;
using System.Management;
using System.Diagnostics;
using System.Collections.Specialized;

namespace Reliance.NET.UI
{
    public static class WindowsServiceEx
    {
        private static readonly ILog Log = LogProvider.GetCurrentClassLogger();

        public static void StopService(Services svc)
        {
            // The lookup compares the enum-derived name with each service's DisplayName, not its
            // short service name, using case-sensitive ordinal equality; the first match wins.
            ServiceController[] services = ServiceController.GetServices();
            var svcName = GetEnumName(svc);
            var targetSvc = services.FirstOrDefault(x => x.DisplayName.Equals(svcName));
            if (targetSvc == null)
            {
                Log.ErrorFormat("!!!Service {0} not found", svcName);
                return;
            }
            // Only the custom control code 129 is sent, which the service itself must handle;
            // ExecuteCommand throws if the service rejects it or cannot be reached.
            targetSvc.ExecuteCommand(129);
        }

        public static int CleanOutReliancePrinters()
        {
            // function to delete all local Reliance printers
            var scope = new ManagementScope(ManagementPath.DefaultPath);
            // Connecting the scope up front makes a WMI connection failure throw here, before any
            // enumeration starts.
            scope.Connect();

            ObjectQuery query = new SelectQuery("select * from Win32_Printer");
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query))
            {
                ManagementObjectCollection coll = searcher.Get();
                var cnt = 0;
                foreach (ManagementObject printer in coll)
                {
                    string printerName = printer["Name"].ToString();
                    if (string.IsNullOrEmpty(printerName)) continue;

                    try
                    {
                        // Lower-casing makes the match case-insensitive, so both "Reliance X" and
                        // "RELIANCE" qualify.
                        if (printerName.ToLower().Contains("reliance"))
                        {
                            // Purging removes pending jobs before the printer object is deleted; a
                            // purge failure is only logged, and deletion is still attempted.
                            try
                            {
                                using (PrintServer ps = new PrintServer())
                                {
                                    using (PrintQueue queue = new PrintQueue(ps, printerName, PrintSystemDesiredAccess.AdministratePrinter))
                                    {
                                        queue.Purge();
                                    }
                                }
                            }
                            catch (Exception pqe)
                            {
                                Log.ErrorFormat("!!!Error deleting print queue: {0}", pqe.Message);
                            }
                            // The count only rises after Delete returns, so a printer whose
                            // deletion throws is logged by the outer catch and left out of the
                            // returned total.
                            printer.Delete();
                            cnt++;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.ErrorFormat("!!!Error deleting printer: {0}", ex.Message);
                    }
                }

                Log.InfoFormat("Deleted {0} copies of Reliance printer", cnt);
                return cnt;
            }
        }

        public static async Task<DriverVersionInfo> CheckDriverVersionsAsync()
        {
            // The WMI queries block, so they run on a thread-pool task and the caller awaits only
            // the result.
            return await Task.Factory.StartNew(() =>
            {
                try
                {
                    // Print driver
                    var printDriverVersion = string.Empty;
                    var driverQuery = new SelectQuery("Win32_PrinterDriver");
                    driverQuery.SelectedProperties = new StringCollection { "Name", "DriverPath" };
                    // The WQL LIKE pattern with '%' matches driver names that start with the
                    // prefix.
                    driverQuery.Condition = "Name LIKE 'Reliance%'";
                    using var driverSearcher = new ManagementObjectSearcher(driverQuery);
                    using var drivers = driverSearcher.Get();
                    foreach (ManagementBaseObject driver in drivers)
                    {
                        var driverPath = driver.Properties["DriverPath"];
                        if (driverPath.Value == null) continue;
                        // The version comes from the ProductVersion of the driver file on disk,
                        // not from WMI; the first driver with a non-null path is used, and the
                        // rest are skipped.
                        printDriverVersion = FileVersionInfo.GetVersionInfo(driverPath.Value.ToString()).ProductVersion;
                        Log.InfoFormat("Print Driver Version: {0}", printDriverVersion);
                        break;
                    }

                    // CDC driver
                    var cdcDriverVersion = string.Empty;
                    var pnpQuery = new SelectQuery("Win32_PnPSignedDriver");
                    pnpQuery.SelectedProperties = new StringCollection { "DriverVersion", "Description" };
                    pnpQuery.Condition = "DeviceClass = 'PORTS'";
                    using var pnpSearcher = new ManagementObjectSearcher(pnpQuery);
                    using var devices = pnpSearcher.Get();
                    foreach (ManagementBaseObject device in devices)
                    {
                        var desc = device.Properties["Description"];
                        // Only port-class devices whose description contains the vendor string
                        // count; others, or those with a null description or version, are skipped.
                        if (desc.Value == null || !desc.Value.ToString().Contains("Pyramid Technologies")) continue;
                        var version = device.Properties["DriverVersion"];
                        if (version.Value == null) continue;
                        cdcDriverVersion = version.Value.ToString();
                        Log.InfoFormat("CDC Driver Version: {0}", cdcDriverVersion);
                        break;
                    }

                    return new DriverVersionInfo(printDriverVersion, cdcDriverVersion);
                }
                catch (Exception ex)
                {
                    Log.ErrorFormat("!!!Failed to query driver versions: {0}", ex.Message);
                }
                // Any exception in either query drops both readings, even one already found, and
                // returns the parameterless DriverVersionInfo instead.
                return new DriverVersionInfo();
            });
        }
    }
}
