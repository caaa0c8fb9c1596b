// Stand-in for the backup server's FTP store: a small FTP server that serves one folder on
// 127.0.0.1 with the dialogue the control expects. Greeting 220; REIN 220; USER 331; PASS 332
// when an account is required, else 230; ACCT 230; 530 for a wrong user, password or account;
// PWD, SYST, TYPE, PASV, REST, RETR, DELE (550 for a missing file), NOOP, QUIT.
// Usage: mono FtpServer.exe <folder> <port> <user> <password> [account]
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace FtpServerStub
{
    public class FtpServer
    {
        private readonly string root, user, password, account;
        private readonly TcpListener listener;

        public FtpServer(string root, int port, string user, string password, string account)
        {
            this.root = Path.GetFullPath(root);
            this.user = user;
            this.password = password;
            this.account = account;
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        public static void Main(string[] args)
        {
            if (args.Length < 4)
            {
                Console.Error.WriteLine("Usage: FtpServer <folder> <port> <user> <password> [account]");
                Environment.Exit(2);
            }
            FtpServer server = new FtpServer(args[0], int.Parse(args[1]), args[2], args[3], args.Length > 4 ? args[4] : null);
            server.Start();
            Console.WriteLine("Serving " + server.root + " on 127.0.0.1:" + server.Port);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient client = listener.AcceptTcpClient();
                        new Thread(() => Serve(client)) { IsBackground = true }.Start();
                    }
                }
                catch (SocketException) { }
                catch (ObjectDisposedException) { }
            }) { IsBackground = true }.Start();
        }

        public void Stop() { listener.Stop(); }

        // The client may append its version to the user name ("name$V.12.00.006").
        private bool Valid(string given, string givenPassword, string givenAccount)
        {
            int v = given == null ? -1 : given.IndexOf("$V.");
            return (v >= 0 ? given.Substring(0, v) : given) == user && givenPassword == password && givenAccount == account;
        }

        private string Local(string path)
        {
            string full = Path.GetFullPath(Path.Combine(root, path.TrimStart('/')));
            return full.StartsWith(root) ? full : null;
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                StreamReader reader = new StreamReader(client.GetStream(), Encoding.UTF8);
                StreamWriter writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false)) { NewLine = "\r\n", AutoFlush = true };
                string givenUser = null, givenPassword = null;
                bool loggedIn = false;
                long restart = 0;
                TcpListener passive = null;
                writer.WriteLine("220 Backup server ready.");
                try
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        int space = line.IndexOf(' ');
                        string command = (space < 0 ? line : line.Substring(0, space)).ToUpperInvariant();
                        string argument = space < 0 ? "" : line.Substring(space + 1);
                        string file;
                        switch (command)
                        {
                            case "REIN":
                                loggedIn = false;
                                givenUser = givenPassword = null;
                                writer.WriteLine("220 Service ready for new user.");
                                break;
                            case "USER":
                                givenUser = argument;
                                loggedIn = false;
                                writer.WriteLine("331 User name okay, need password.");
                                break;
                            case "PASS":
                                givenPassword = argument;
                                if (account != null)
                                    writer.WriteLine("332 Need account for login.");
                                else if (loggedIn = Valid(givenUser, givenPassword, null))
                                    writer.WriteLine("230 User logged in.");
                                else
                                    writer.WriteLine("530 Not logged in.");
                                break;
                            case "ACCT":
                                if (loggedIn = account != null && Valid(givenUser, givenPassword, argument))
                                    writer.WriteLine("230 User logged in.");
                                else
                                    writer.WriteLine("530 Not logged in.");
                                break;
                            case "QUIT":
                                writer.WriteLine("221 Goodbye.");
                                return;
                            case "NOOP":
                                writer.WriteLine("200 OK.");
                                break;
                            default:
                                if (!loggedIn)
                                    writer.WriteLine("530 Not logged in.");
                                else if (command == "PWD")
                                    writer.WriteLine("257 \"/\" is the current directory.");
                                else if (command == "SYST")
                                    writer.WriteLine("215 UNIX Type: L8");
                                else if (command == "TYPE")
                                    writer.WriteLine("200 Type set to " + argument + ".");
                                else if (command == "PASV")
                                {
                                    passive = new TcpListener(IPAddress.Loopback, 0);
                                    passive.Start();
                                    int port = ((IPEndPoint)passive.LocalEndpoint).Port;
                                    writer.WriteLine("227 Entering Passive Mode (127,0,0,1," + port / 256 + "," + port % 256 + ").");
                                }
                                else if (command == "REST")
                                {
                                    restart = long.Parse(argument);
                                    writer.WriteLine("350 Restarting at " + restart + ".");
                                }
                                else if (command == "RETR" && passive != null && (file = Local(argument)) != null && File.Exists(file))
                                {
                                    writer.WriteLine("150 Opening BINARY mode data connection.");
                                    using (TcpClient data = passive.AcceptTcpClient())
                                    using (FileStream input = File.OpenRead(file))
                                    {
                                        input.Seek(restart, SeekOrigin.Begin);
                                        input.CopyTo(data.GetStream());
                                    }
                                    passive.Stop();
                                    passive = null;
                                    restart = 0;
                                    writer.WriteLine("226 Transfer complete.");
                                }
                                else if (command == "DELE" && (file = Local(argument)) != null && File.Exists(file))
                                {
                                    File.Delete(file);
                                    writer.WriteLine("250 File deleted.");
                                }
                                else if (command == "RETR" || command == "DELE")
                                    writer.WriteLine("550 " + argument + ": No such file.");
                                else
                                    writer.WriteLine("502 Command not implemented.");
                                break;
                        }
                    }
                }
                catch (IOException) { }
                finally
                {
                    if (passive != null)
                        passive.Stop();
                }
            }
        }
    }
}
