/*
 * Marked obsolete with error set to true, so any code that uses this command fails to compile. The
 * command asks the user for a place and queries the maps service for KML, with the country
 * appended to the query. If the service returns a folder of matches, the user picks one, and a
 * pick without coordinates is sent again as a new query. The chosen point is reprojected to the
 * current SRID and the selected visualization is framed on a square of fixed ground size around
 * it. Kml, Folder, PlaceMark and GooglePoint are the shapes the response is deserialized into, and
 * LectorXml replaces the root tag before deserializing.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;
using ZenlaVo.Common.DinaMap.CommandSupport;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.Types.Net;
using ZenlaVo.Common.WinControls;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.View
{
	[Obsolete("Se elimina esta herramienta debido al cambio en las condiciones de uso de este servicio de Google.", true)]
	public class CommandGoogleMapsSearch : CommandBase
	{
		static String MSG_GoogleSearch = "Búsqueda mediante GoogleMaps";
		static String MSG_EnterPlace = "Introduzca el lugar que desea encontrar";
		static String MSG_NoSearchFound = "Término no encontrado";
		static String MSG_SelectOneOption = "Seleccione una de las opciones";
		static String MSG_Asking = "Realizando petición ...";
		/// <summary>
		/// Runs before the first use of the type, so the messages are processed before any instance
		/// shows them.
		/// </summary>
		static CommandGoogleMapsSearch()
		{
			Helpers.TranslateMessages<CommandGoogleMapsSearch>();
		}

		/// <summary>
		/// These four properties are read in Search and ReadKml without null checks, so they must
		/// be set before activation.
		/// </summary>
		public INotification Notification { get; set; }
		public IGeoTrfFactory GeoTrfFactory { get; set; }
		public IXmlSerializationFactory XmlSerializationFactory { get; set; }
		public IHttpWebRequestFactory WebRequestFactory { get; set; }

		public CommandGoogleMapsSearch(ICommandManager commandManager) : base(commandManager)
		{
			EnabledWithVisualization = true;
		}

		public override void OnActivated()
		{
			base.OnActivated();
			String str;
			using (var fis = new FormInputString())
			{
				fis.Text = MSG_GoogleSearch;
				fis.Label = MSG_EnterPlace;
				if (fis.ShowDialog() != System.Windows.Forms.DialogResult.OK)
				{
					return;
				}
				str = fis.InputText + ",España";
			}

			Helpers.BeginThread(Search, str);
		}

		/// <summary>
		/// Each round fetches and reads KML. A folder with no name means a single result, held in
		/// Placemark. Cancelling the picker ends the search silently. Every error, including not
		/// found, is passed to ExceptionHandler.
		/// </summary>
		void Search(String str)
		{
			try
			{
				Kml kml;
				PlaceMark p;
				while (true)
				{
					kml = ReadKml(str);

					if (kml == null)
					{
						throw new Exception(MSG_NoSearchFound);
					}

					// Nuevo Nivel de trabajo
					if (kml.Folder.name == null)
					{
						p = kml.Placemark;
						break;
					}

					// Nuevo término de búsqueda
					using (var fss = new FormSelectString())
					{
						fss.Text = MSG_GoogleSearch;
						fss.Label = MSG_SelectOneOption;
						fss.DataSource = kml.Folder.Placemark;
						if (fss.ShowDialog() != System.Windows.Forms.DialogResult.OK)
						{
							return;
						}
						p = (PlaceMark) fss.SelectedValue;

						if (p.Point == null || String.IsNullOrEmpty(p.Point.coordinates))
						{
							str = p.UsefulName;
							continue;
						}
						break;
					}
				}

				var coord = p.Point.coordinates;
				if (String.IsNullOrEmpty(coord))
				{
					throw new Exception(MSG_NoSearchFound);
				}

				// Punto de referencia en coordenadas metros
				var centerpoint = ReadCoord(coord);
				if (centerpoint == null)
				{
					throw new Exception(MSG_NoSearchFound);
				}

				// Without a current extension nothing is moved.
				var extension = Document.SelectedVisualization.CurrentExtension;
				if (extension == null)
				{
					return;
				}

				// Reproyección a la proyección actual
				if (SridInfo.WGS84 != extension.SRID)
				{
					centerpoint = GeoTrfFactory.CreateProjector(SridInfo.WGS84, extension.SRID, Mallas._2009).Trf(centerpoint);
				}

				// Tamaño en metros de una pantalla
				int sridRef = 23030;
				var bottomLeft = new DoublePoint(sridRef,    0d, 0d);
				var bottomRight = new DoublePoint(sridRef, 3000, 0d);
				if (sridRef != extension.SRID)
				{
					var trf = GeoTrfFactory.CreateProjector(sridRef, extension.SRID, Mallas._2009);
					bottomLeft = trf.Trf(bottomLeft);
					bottomRight = trf.Trf(bottomRight);
				}
				var length = bottomRight.X - bottomLeft.X;

				// Encuadra un tamaño de pantalla en torno a el área de búsqueda
				extension = new BoxEntity(extension.SRID, new DoubleBox(centerpoint, length, length));
				Document.SelectedVisualization.CurrentExtension = extension;
			}

			catch (Exception e)
			{
				ExceptionHandler.HandleException(e);
			}
		}

		Kml ReadKml(String str)
		{
			var message = MSG_Asking;
			using (Notification.Begin(message))
			{
				var address = "http://maps.google.es/maps?q='" + str + "'&output=kml";
				using (Stream stream = (WebRequestFactory as IWebRequestFactory).Create(address).GetStream())
				{
					var lxml = new LectorXml(XmlSerializationFactory);
					return lxml.ReadKml(stream);
				}
			}
		}

		/// <summary>
		/// Returns null unless the string has exactly 3 comma-separated parts, and reads the first
		/// two with '.' as the decimal separator. For example, "-3.7,40.4,0" gives X -3.7 and Y
		/// 40.4, and the third part is ignored.
		/// </summary>
		static DoublePoint ReadCoord(String str)
		{		
			var entero = str.Split(',');
			if (entero.GetLength(0) != 3)
			{
				return null;
			}
			var nmi = new NumberFormatInfo { NumberDecimalSeparator = ".", NumberGroupSeparator = ",", };
			var x = Convert.ToDouble(entero[0], nmi);
			var y = Convert.ToDouble(entero[1], nmi);
			return new DoublePoint(x, y);
		}
	}

	
	#region KML handling
	[XmlType("kml")]
	public class Kml
	{
		public Folder Folder { get; set; }
		public PlaceMark Placemark { get; set; }

		/// <summary>
		/// Folder and Placemark start non-null; Search reads kml.Folder.name without a check.
		/// </summary>
		public Kml()
		{
			Folder = new Folder();
			Placemark = new PlaceMark();
		}
	}

	public class Folder
	{
		/// <summary>
		/// Each repeated Placemark element becomes one array entry.
		/// </summary>
		[XmlElement("Placemark")]
		public PlaceMark[] Placemark { get; set; }
		public String name { get; set; }
	}

	public class PlaceMark
	{
		public String name { get; set; }
		public String address { get; set; }

		public GooglePoint Point { get; set; }

		public PlaceMark()
		{
			Point = new GooglePoint();
		}

		/// <summary>
		/// Returns the whole name when it has no '&gt;'. Otherwise it returns the text between the
		/// first '&gt;' and the next '&lt;', or null when that text starts with "España". For
		/// example, "&lt;b&gt;Madrid&lt;/b&gt;" gives "Madrid".
		/// </summary>
		public String UsefulName
		{
			get
			{
				var entero = name.Split('>');
				if (entero.Length == 1)
				{
					return entero[0];
				}
				entero = entero[1].Split('<');				
				if (entero[0].StartsWith("España"))
				{
					return null;
				}
				return entero[0];
			}
		}

		public override string ToString()
		{
			return UsefulName;	
		}
	}

	public class GooglePoint
	{
		public String coordinates { get; set; }
	}


	public class LectorXml
	{
		/// <summary>
		/// Replacement root start tag that declares only the xsi and xsd namespaces, so any
		/// namespace on the response's own root tag is dropped.
		/// </summary>
		const String header = "<kml xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">";
		readonly IXmlSerialization serializer;
		
		public LectorXml(IXmlSerializationFactory xmlSerializationFactory)
		{
			this.serializer = xmlSerializationFactory.CreateXmlSerialization();
		}
		
		/// <summary>
		/// The Stream overload closes the opened file.
		/// </summary>
		public Kml ReadKml(String file)
		{
			return ReadKml(File.Open(file, FileMode.Open));
		}

		/// <summary>
		/// Lee el kml, cierra el stream
		/// </summary>
		public Kml ReadKml(Stream stream)
		{
			if (stream == null)
			{
				return null;
			}
			try
			{
				var tr = new StreamReader(stream);
				var str = tr.ReadToEnd();

				// Locate KML header; without an XML declaration only the root start tag is replaced.
				if (!str.TrimStart().StartsWith("<?xml", StringComparison.Ordinal))
					str = "<?xml version=\"1.0\"?>" + str;
				// Splits at the first two '>' only. For "<?xml version=\"1.0\"?><kml
				// xmlns=\"x\"><Document>…", a[0] is the declaration without its '>', a[1] is the
				// kml start tag and a[2] is the rest. The result is the declaration, then header,
				// then the rest; with fewer than 3 parts null is returned, which Search reports as
				// not found.
				var a = str.Split(new[] { '>' }, 3);
				if (a.Length < 3)
				{
					return null;
				}
				str = a[0] + ">" + header + a[2];

				return serializer.Deserialize<Kml>(str);								
			}
			finally
			{
				// The stream is closed even when reading or deserialization throws.
				stream.Close();
			}
		}
	}
	#endregion
}
