/*
 * Stand-in for the archive's index server, which can't be had here. It serves the client of
 * stubs/EloixClient over HTTP at the URL it is started with and keeps the archive in memory
 * (Archive.cs): a POST of JSON calls the method it names, a POST to an upload URL stores a
 * version's bytes, and a GET of that URL returns them.
 * Start: IndexServer.exe <url> <user> <password> [documentMask ...]
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using EloixClient.IndexServer;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IndexServer
{
    public static class Program
    {
        private static readonly HashSet<string> s_tickets = new HashSet<string>();

        public static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("Usage: IndexServer.exe <url> <user> <password> [documentMask ...]");
                return 2;
            }

            Archive archive = new Archive(args[0], args.Skip(3));
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(new Uri(args[0]).GetLeftPart(UriPartial.Authority) + "/");
            listener.Start();
            Console.WriteLine("Index server listening at " + args[0]);

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                byte[] answer;
                try
                {
                    answer = Handle(context.Request, archive, args[1], args[2]);
                }
                catch (Exception ex)
                {
                    context.Response.StatusCode = 500;
                    answer = Encoding.UTF8.GetBytes((ex is TargetInvocationException ? ex.InnerException : ex).Message);
                }
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            }
        }

        private static byte[] Handle(HttpListenerRequest request, Archive archive, string user, string password)
        {
            MemoryStream body = new MemoryStream();
            request.InputStream.CopyTo(body);

            string vid = request.QueryString["vid"];
            if (vid != null)
            {
                if (!s_tickets.Contains(request.QueryString["ticket"] ?? ""))
                    throw new Exception("Invalid ticket");
                if (request.HttpMethod == "GET")
                    return archive.Content[int.Parse(vid)];
                archive.Content[int.Parse(vid)] = body.ToArray();
                return Encoding.UTF8.GetBytes(vid);
            }

            JObject call = JObject.Parse(Encoding.UTF8.GetString(body.ToArray()));
            string method = (string)call["method"];
            string ticket = (string)call["ticket"] ?? "";
            JArray args = (JArray)call["args"];
            object result = null;

            if (method == "login")
            {
                // Only the one user and password given on the command line can log in in this
                // stub, unlike the archive's index server, which checks the archive's own user
                // accounts.
                if ((string)args[0] != user || (string)args[1] != password)
                    throw new Exception("Login refused for user " + args[0]);
                ticket = Guid.NewGuid().ToString("N");
                s_tickets.Add(ticket);
                result = ticket;
            }
            else if (!s_tickets.Contains(ticket))
                throw new Exception("Invalid ticket");
            else if (method == "logout")
                s_tickets.Remove(ticket);
            else
            {
                MethodInfo m = typeof(IXConnIXServicePortIF_2).GetMethod(method);
                if (m == null)
                    throw new Exception("Unknown method " + method);
                archive.Ticket = ticket;
                result = m.Invoke(archive, m.GetParameters().Select((p, i) => args[i].ToObject(p.ParameterType)).ToArray());
            }
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(result));
        }
    }
}
