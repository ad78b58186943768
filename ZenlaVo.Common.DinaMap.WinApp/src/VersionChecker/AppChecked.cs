/*
 * Sends the application's name and version to each version checking service URL in turn and reads
 * back a message. CheckVersion walks the URLs through Check, which posts the serialized AppInfo as
 * XML and deserializes the reply as another AppInfo. Connection failures move on to the next URL.
 * A deserialized reply or an undeserializable one ends the loop.
 */
namespace ZenlaVo.Common.DinaMap.WinApp.VersionChecker
{
	using System;
	using ZenlaVo.Common.Types;
	using ZenlaVo.Common.Types.Interfaces;
	using ZenlaVo.Common.Types.Net;
	using ZenlaVo.Common.Types.VersionChecker;
	using ZenlaVo.Common.DinaMap.Interfaces;

	public class AppChecked
	{
		private readonly IXmlSerialization serializer;
		private readonly IHttpWebRequestFactory webFactory;
		private static string MSG_InvalidConfiguration = "No se ha definido la dirección de ningún Servicio de Verificación de Versiones.\nSe deshabilitará el componente de acceso a bases de datos DinaNet.";
		private static string MSG_NoService = "No se ha podido conectar con el Servicio de Verificación de Versiones.\nSe deshabilitará el componente de acceso a bases de datos DinaNet.";
		/// <summary>
		/// Built once in the constructor with an empty AppMessage, and the same object is
		/// serialized for every request.
		/// </summary>
		private readonly AppInfo info;

		static AppChecked()
		{
			Helpers.TranslateMessages<AppChecked>();
		}


		public AppChecked(IApp data, IXmlSerializationFactory xmlSerializationFactory, IHttpWebRequestFactory webRequestCreate)
		{
			serializer = xmlSerializationFactory.CreateXmlSerialization();
			webFactory = webRequestCreate;
			info = new AppInfo()
			{
				AppName = data.Name,
				AppVersion = data.Version.ToString(),
				AppMessage = ""
			};
		}

		/// <summary>
		/// Sends the current installed version to the listed URLs, stopping at the
		/// first one that answers.
		/// </summary>
		/// <param name="urls">List of URLs to an ADI</param>
		/// <param name="finalMessage">Message retrieved from the ADI, or an error message</param>
		/// <returns>True if no valid answer was received</returns>
		public bool CheckVersion(string[] urls, out string finalMessage)
		{
			// A null or empty list returns false with the configuration message, without any
			// request.
			if (Helpers.IsNullOrEmpty(urls))
			{
				finalMessage = MSG_InvalidConfiguration;
				return false;
			}

			foreach (string url in urls)
			{
				string msg;
				// Check returns false only when a reply was deserialized, so its AppMessage is
				// returned with false. For example, with URLs A and B, if A throws on send and B
				// answers "x", the result is false with "x".
				if(!Check(url, out msg))
				{
					finalMessage = msg;
					return false;
				}
				// Reached only when Check returned true. An empty message means the reply could
				// not be deserialized, so the loop stops with true and "". MSG_NoService means the
				// connection failed, so the next URL is tried.
				if (string.IsNullOrEmpty(msg))
				{
					finalMessage = "";
					return true;
				}
			}
			// Every URL failed to connect: returns true with MSG_NoService.
			finalMessage = MSG_NoService;
			return true;
		}

		private bool Check(string url, out string message)
		{
			IWebRequest request = webFactory.Create(url);

			System.IO.Stream stream;
			try
			{
				string x = serializer.Serialize(info);

				// The XML declaration's "utf-16" is replaced by "utf-8" before sending.
				// Encoding.ASCII turns any non-ASCII character into '?'.
				byte[] buffer = System.Text.Encoding.ASCII.GetBytes(x.Replace("utf-16", "utf-8"));
				request.SetRequestStream(buffer, "text/xml");
				stream = request.GetStream();
			}
			catch (Exception ex)
			{
				// Send and connection errors are logged and reported as MSG_NoService with true,
				// so CheckVersion tries the next URL.
				ExceptionHandler.LogException(ex);
				message = MSG_NoService;
				return true;
			}
			try
			{
				AppInfo appInfo = serializer.DeserializeFromStream<AppInfo>(stream);
				message = appInfo.AppMessage;
				return false;
			}
			catch (Exception)
			{
				// Deserialization errors are not logged. The empty message tells CheckVersion to
				// stop with true.
				message = "";
				return true;
			}
		}
	}
}
