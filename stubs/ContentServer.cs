// Stands in for the publisher's servers: on 127.0.0.1, answers a proxied request for http://HOST/PATH
// with the file stubs/content/HOST/PATH, or 404.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

public static class ContentServer
{
	static int port;

	public static int Start(string root)
	{
		if (port == 0)
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			port = ((IPEndPoint)listener.LocalEndpoint).Port;
			Thread thread = new Thread(() =>
			{
				while (true)
				{
					TcpClient client = listener.AcceptTcpClient();
					ThreadPool.QueueUserWorkItem(_ => Serve(client, root));
				}
			});
			thread.IsBackground = true;
			thread.Start();
		}
		return port;
	}

	static void Serve(TcpClient client, string root)
	{
		using (client)
		{
			NetworkStream stream = client.GetStream();
			StreamReader reader = new StreamReader(stream);
			// Method and headers are read past and ignored; only the absolute URI in the request
			// line chooses the file.
			Uri uri = new Uri(reader.ReadLine().Split(' ')[1]);
			while (!string.IsNullOrEmpty(reader.ReadLine()))
			{
			}
			string file = Path.Combine(root, uri.Host + Uri.UnescapeDataString(uri.AbsolutePath));
			byte[] body = File.Exists(file) ? File.ReadAllBytes(file) : new byte[0];
			string status = File.Exists(file) ? "200 OK" : "404 Not Found";
			stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n"));
			stream.Write(body);
		}
	}
}
