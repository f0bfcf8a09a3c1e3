/*
 * Starts the example host as a separate mono process on a loopback port, once for the whole
 * "Service" test collection, and waits until it reports that it listens. It also builds WCF
 * clients configured the way the front end builds them, and runs SQL directly against the host's
 * database. The connection string is read from the server assembly's config in the app folder, so
 * the tests and the host use the same database. Dispose stops the host process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel.Security;
using System.Threading;
using System.ServiceModel;
using Npgsql;
using SYRATO.ApplicationFoundation.Components.ConfigFileIo_;
using SYRATO.ApplicationFoundation.Contracts.DataContracts;
using SYRATO.Jps2Access.Contracts.OperationContracts;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The example host started on a free loopback port from the app folder, as run.sh start does,
    /// and a WCF client as the front end builds it.
    /// </summary>
    public sealed class ServiceFixture : IDisposable
    {
        /// <summary>
        /// The app folder lies two levels above the test assembly's folder.
        /// </summary>
        public static readonly string AppFolder =
            Path.GetFullPath(Path.Combine(Path.GetDirectoryName(new Uri(typeof(ServiceFixture).Assembly.CodeBase).LocalPath), "..", "..", "app"));

        private readonly Process _host;
        private readonly string _address;

        public ServiceFixture()
        {
            // Port 0 lets the system pick a free port. The listener is stopped right after, so the
            // host can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            _address = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/DataAccess.svc";
            listener.Stop();

            // The address is Host.exe's only argument, and the working directory is the app
            // folder, where Host.exe and the certificate are found.
            var start = new ProcessStartInfo("mono", "Host.exe " + _address)
            {
                WorkingDirectory = AppFolder,
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            // MONO_IOMAP=all makes Mono resolve file paths regardless of case and Windows-style
            // separators.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            _host = Process.Start(start);
            var listening = new ManualResetEventSlim();
            _host.OutputDataReceived += (sender, e) =>
            {
                // e.Data is null once the output stream ends, hence the check before StartsWith.
                if (e.Data != null && e.Data.StartsWith("Der Dienst hört auf")) listening.Set();
            };
            _host.BeginOutputReadLine();
            // If the host does not announce itself within 60 seconds, the process is stopped
            // before throwing, since xUnit will not dispose a fixture whose constructor failed.
            if (!listening.Wait(TimeSpan.FromSeconds(60)))
            {
                Dispose();
                throw new InvalidOperationException("Der Host ist nicht gestartet.");
            }
        }

        public static string ConnectionString
        {
            get
            {
                // Read on every access, not cached, from the settings of the server assembly.
                return new ConfigFileIo().GetWebAppSetting(new AppConfigInfo
                {
                    AssemblyPath = Path.Combine(AppFolder, "bin", "SYRATO.Jps2Access.Executables.Server.dll"),
                    Key = "ServerConnectionString"
                });
            }
        }

        public IDataAccess Client(string userName, string password)
        {
            // Message security with user-name credentials. Because negotiation is off, the client
            // must already hold the service certificate, which is loaded below. Because no
            // security context is established, each call is authenticated by itself.
            var binding = new WSHttpBinding(SecurityMode.Message);
            binding.Security.Message.ClientCredentialType = MessageCredentialType.UserName;
            binding.Security.Message.NegotiateServiceCredential = false;
            binding.Security.Message.EstablishSecurityContext = false;
            var factory = new ChannelFactory<IDataAccess>(binding,
                new EndpointAddress(new Uri(_address), EndpointIdentity.CreateDnsIdentity("localhost")));
            factory.Credentials.UserName.UserName = userName;
            factory.Credentials.UserName.Password = password;
            factory.Credentials.ServiceCertificate.DefaultCertificate =
                new X509Certificate2(Path.Combine(AppFolder, "SYRATO_Jps2Access.cer"));
            factory.Credentials.ServiceCertificate.Authentication.CertificateValidationMode = X509CertificateValidationMode.None;
            return factory.CreateChannel();
        }

        public static void Execute(string sql, params object[] values)
        {
            // Enlist=false: after a WCF call in this process, Npgsql on Mono would open in a transaction that never ends.
            using (var connection = new NpgsqlConnection(ConnectionString + ";Enlist=false"))
            using (var command = new NpgsqlCommand(sql, connection))
            {
                for (var i = 0; i < values.Length; i++)
                {
                    // Values are bound by position as p0, p1, and so on, matching @p0 and @p1 in
                    // the SQL.
                    command.Parameters.AddWithValue("p" + i, values[i]);
                }

                connection.Open();
                // If ExecuteNonQuery throws, Commit is skipped and disposing the transaction rolls
                // it back.
                using (command.Transaction = connection.BeginTransaction())
                {
                    command.ExecuteNonQuery();
                    command.Transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Also called from the constructor when the host does not start; WaitForExit makes sure
        /// the process is gone before the next run binds ports again.
        /// </summary>
        public void Dispose()
        {
            if (!_host.HasExited) _host.Kill();
            _host.WaitForExit();
        }
    }

    /// <summary>
    /// Makes one ServiceFixture shared by all classes in the "Service" collection; xUnit runs the
    /// tests of one collection one after another, which the shared database needs.
    /// </summary>
    [CollectionDefinition("Service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture>
    {
    }
}
