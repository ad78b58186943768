using System;
using System.ComponentModel;
using System.Drawing;
using System.Net;
using System.Threading;
using Bratetia.Globalization;

namespace Bratetia.Image.KML
{
    /// <summary>
    /// A layer of a KML server selected as an image, and one tile of it being downloaded: the
    /// tile "i_j" of a level is fetched on a pool thread and its event is set when done (Img stays
    /// null if the download fails).
    /// </summary>
    public class KmlImage : GlobalizedObject
    {
        private const string TILE_REQUEST_FORMAT = "{0}/KMLOpen.aspx/{1}/{2}/{3}/{4}/{5}.png";

        private string name = "";
        private readonly string url;
        private readonly ManualResetEvent doneEvent;

        public KmlImage()
        {
        }

        public KmlImage(string url, Guid guid, int level, string tile, string layerName, string crs, int index, ManualResetEvent doneEvent)
        {
            this.url = string.Format(TILE_REQUEST_FORMAT, url, guid, layerName, crs, level, tile);
            this.doneEvent = doneEvent;
            name = layerName;
        }

        [Browsable(true), Category("Atributos"), DisplayName("1 - Nombre"), Description("Nombre de la capa KML")]
        public string Name
        {
            get { return name; }
            set { name = value.Trim(); }
        }

        [Browsable(false)]
        public Bitmap Img { get; private set; }

        public void ThreadPoolCallback(object threadContext)
        {
            try
            {
                using (WebClient client = new WebClient())
                using (System.IO.MemoryStream ms = new System.IO.MemoryStream(client.DownloadData(url)))
                    Img = new Bitmap(ms);
            }
            catch (Exception e)
            {
                AppInfo.Log("KmlImage " + url + ": " + e.Message);
            }
            finally
            {
                doneEvent.Set();
            }
        }

        public override string ToString()
        {
            return name;
        }
    }
}
