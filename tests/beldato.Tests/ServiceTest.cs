/*
 * Gives each service-backed test its own temporary folder holding events.json and a one-user
 * users.json, starts EventService on that folder and a loopback port, and points the SERVICE_URL
 * environment variable at it so the code under test can reach it. Dispose undoes these steps in
 * reverse order before the base teardown runs.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace beldato.Tests
{
    // A test with the event service stand-in on a free loopback port, serving the test's own data.
    public abstract class ServiceTest : DeviceTest
    {
        /// <summary>
        /// A new Guid per test instance means no two tests share data files.
        /// </summary>
        protected readonly string ServiceFolder = Path.Combine(Path.GetTempPath(), "beldato-service-" + Guid.NewGuid());
        EventService.EventService service;

        protected void StartService(string eventsJson)
        {
            Directory.CreateDirectory(ServiceFolder);
            File.WriteAllText(Path.Combine(ServiceFolder, "events.json"), eventsJson);
            File.WriteAllText(Path.Combine(ServiceFolder, "users.json"), "{ \"anne\": \"rock\" }");
            // Binding to port 0 lets the OS pick a free port, and the listener is stopped at once
            // so EventService can bind that port.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            service = new EventService.EventService(port, ServiceFolder);
            Environment.SetEnvironmentVariable("SERVICE_URL", "http://127.0.0.1:" + port + "/");
        }

        protected static string Event(long id, DateTimeOffset date, string place = "Vega", string status = "")
        {
            return "{ \"Id\": " + id + ", \"DateTime\": \"" + date.ToString("o") + "\", \"Description\": \"Koncert " + id + "\", \"Place\": \"" + place + "\", \"Price\": \"100 kr\", \"EventStatus\": \"" + status + "\" }";
        }

        public override void Dispose()
        {
            // service is still null if StartService was never called.
            service?.Dispose();
            Environment.SetEnvironmentVariable("SERVICE_URL", null);
            Directory.Delete(ServiceFolder, true);
            base.Dispose();
        }
    }
}
