// Stand-in for the product portal's download and sign-in services, as a small HTTP server on
// 127.0.0.1:
//   POST /token                                  signs a user in (form field "user") and answers a
//                                                new token as plain text;
//   GET  /products/{id}/attachment?application=  answers the product's QPD attachment, the file
//                                                {id}.qpd of the folder, to a request carrying
//                                                "Authorization: Bearer <token>" with a token it
//                                                handed out: 401 without one, 404 for a product
//                                                it does not have.
// Start: Portal.exe <port> <folder of .qpd files>. It serves until the process is ended.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace Portal
{
    public static class Program
    {
        private static readonly HashSet<string> tokens = new HashSet<string>();

        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("Usage: Portal.exe <port> <folder of .qpd files>");
                return 2;
            }

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", int.Parse(args[0])));
            listener.Start();
            Console.WriteLine("Listening on http://127.0.0.1:{0}/, serving {1}", args[0], Path.GetFullPath(args[1]));
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                using (HttpListenerResponse response = context.Response)
                {
                    // One request a connection: the server answers one request at a time.
                    response.KeepAlive = false;
                    byte[] body = new byte[0];
                    response.StatusCode = (int)Answer(context.Request, args[1], ref body);
                    response.ContentLength64 = body.Length;
                    response.OutputStream.Write(body, 0, body.Length);
                    Console.WriteLine("{0} {1} {2}", context.Request.HttpMethod, context.Request.Url.AbsolutePath, response.StatusCode);
                }
            }
        }

        private static HttpStatusCode Answer(HttpListenerRequest request, string folder, ref byte[] body)
        {
            string[] path = request.Url.AbsolutePath.Trim('/').Split('/');
            if (request.HttpMethod == "POST" && path.Length == 1 && path[0] == "token")
            {
                string token = Guid.NewGuid().ToString("N");
                tokens.Add(token);
                body = Encoding.UTF8.GetBytes(token);
                return HttpStatusCode.OK;
            }

            if (request.HttpMethod != "GET" || path.Length != 3 || path[0] != "products" || path[2] != "attachment")
                return HttpStatusCode.NotFound;
            string authorization = request.Headers["Authorization"] ?? string.Empty;
            if (!authorization.StartsWith("Bearer ") || !tokens.Contains(authorization.Substring("Bearer ".Length)))
                return HttpStatusCode.Unauthorized;

            // The id names a file of the folder and nothing outside it.
            string productId = Uri.UnescapeDataString(path[1]);
            string file = Path.Combine(folder, productId + ".qpd");
            if (productId != Path.GetFileName(productId) || !File.Exists(file))
                return HttpStatusCode.NotFound;
            body = File.ReadAllBytes(file);
            return HttpStatusCode.OK;
        }
    }
}
