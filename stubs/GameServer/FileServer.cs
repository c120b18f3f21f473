// Stand-in for the game's server (stubs/GameServer): HTTP on 127.0.0.1 serving finished races' track
// files (/tracks/NAME) and downloadable resources (/resources/NAME).
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace GameServer
{
	/// <summary>
	/// Answers GET requests with the file's bytes, or 404.
	/// </summary>
	public class FileServer : IDisposable
	{
		private readonly HttpListener listener = new HttpListener();
		private readonly string tracksFolder;
		private readonly string resourcesFolder;

		public FileServer(int port, string tracksFolder, string resourcesFolder)
		{
			this.tracksFolder = Path.GetFullPath(tracksFolder);
			this.resourcesFolder = resourcesFolder != null ? Path.GetFullPath(resourcesFolder) : null;
			if (port == 0)
			{
				// HttpListener takes no port 0: borrow a free one from the system.
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			Port = port;
			listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
			listener.Start();
			new Thread(Work) { IsBackground = true, Name = "HTTP" }.Start();
		}

		/// <summary>HTTP port in use.</summary>
		public int Port { get; private set; }

		/// <summary>The resource's file (NAME.xnb, or NAME itself), or null when there is none.</summary>
		public string ResourceFile(string name)
		{
			if (resourcesFolder == null) return null;
			foreach (var file in new[] { name + ".xnb", name })
			{
				var path = Inside(resourcesFolder, file);
				if (path != null && File.Exists(path)) return path;
			}
			return null;
		}

		private static string Inside(string folder, string name)
		{
			var path = Path.GetFullPath(Path.Combine(folder, name));
			return path.StartsWith(folder + Path.DirectorySeparatorChar) ? path : null;
		}

		private void Work()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try { context = listener.GetContext(); }
				catch (HttpListenerException) { return; }
				catch (ObjectDisposedException) { return; }
				catch (InvalidOperationException) { return; }
				ThreadPool.QueueUserWorkItem(_ => Serve(context));
			}
		}

		private void Serve(HttpListenerContext context)
		{
			var response = context.Response;
			try
			{
				string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath);
				string file = null;
				if (path.StartsWith("/tracks/")) file = Inside(tracksFolder, path.Substring("/tracks/".Length));
				else if (path.StartsWith("/resources/") && resourcesFolder != null) file = Inside(resourcesFolder, path.Substring("/resources/".Length));
				if (file != null && File.Exists(file))
				{
					var bytes = File.ReadAllBytes(file);
					response.ContentType = "application/octet-stream";
					response.ContentLength64 = bytes.Length;
					response.OutputStream.Write(bytes, 0, bytes.Length);
				}
				else
				{
					response.StatusCode = 404;
				}
			}
			catch (Exception ex) when (ex is IOException || ex is HttpListenerException) { }
			finally
			{
				try { response.Close(); } catch (Exception) { }
			}
		}

		public void Dispose()
		{
			listener.Close();
		}
	}
}
