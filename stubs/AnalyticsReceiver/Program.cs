// Stand-in for the game's analytics server: listens on this machine (default http://127.0.0.1:8642/), prints each
// submission posted to <address>submitanalytics and answers OK.
using System;
using System.IO;
using System.Net;
using System.Text;

string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:8642/";
var listener = new HttpListener();
listener.Prefixes.Add(prefix);
listener.Start();
Console.WriteLine("Analytics receiver listening on " + prefix);
while (true)
{
    var context = listener.GetContext();
    string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
    Console.WriteLine(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " " + body);
    bool known = context.Request.Url.AbsolutePath.EndsWith("/submitanalytics");
    context.Response.StatusCode = known ? 200 : 404;
    byte[] answer = Encoding.UTF8.GetBytes(known ? "OK" : "Not found");
    context.Response.OutputStream.Write(answer, 0, answer.Length);
    context.Response.Close();
}
