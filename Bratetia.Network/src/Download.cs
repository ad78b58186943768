using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Collections;
using System.Runtime.InteropServices;
namespace Bratetia.Network
{
    /// <summary>
    /// Data structure para cargar la información de descarga
    /// </summary>
    public class Download
    {
        /// <summary>
        /// Evento que envía el progreso de la descarga al delegado al que se engancha
        /// </summary>
        public event DownloadProgress OnDownloadProgress;
        /// <summary>
        /// Método del servidor por el que se pide la información: POST o GET
        /// </summary>
        public string Method { get { return method; } set { method = value; } }
        /// <summary>
        /// Intervalo del InforGap a traspasar. Milesegundos que pasan entre evento OnDownloadProgress
        /// </summary>
        public long InformGap { get { return gapMilieseconds; } set { gapMilieseconds = value; informGap = gapMilieseconds * 10000; } }
        /// <summary>
        /// Tiempo de petición Time Out parametrizable para descargas largas
        /// </summary>
        private int timeOut = 15000;
        /// <summary>
        /// Timeout parametrizable
        /// </summary>
        public int TimeOut { get { return timeOut; } set { timeOut = value; } }
        /// <summary>
        /// Intervalo a traspasar. Milesegundos que pasan entre evento OnDownloadProgress endogeno
        /// </summary>
        long gapMilieseconds = 2000;
        /// <summary>
        /// InformGap en Ticks
        /// </summary>
        long informGap = 20000000;
        /// <summary>
        /// Variable que informa del método del servidor por el que se debe pedir la información. : POST OR GET
        /// </summary>
        private string method = "GET";
        /// <summary>
        /// Url para descargar
        /// </summary>
        private string uriToResolve;
        /// <summary>
        /// Url a la que se conectar para la descarga
        /// </summary>
        public string Url { get { return uriToResolve; } set { uriToResolve = value; } }
        /// <summary>
        /// Nombre sin extensión del fichero a guardar en disco duro
        /// </summary>
        string nameOndisk;
        /// <summary>
        /// Nombre sin extensión del fichero donde se va a guardar
        /// </summary>
        public string NameOndisk { get { return nameOndisk; } set { nameOndisk = value; } }
        /// <summary>
        /// Proxy de conexión por donde se accede a la URL
        /// </summary>
        WebProxy proxy;
        /// <summary>
        /// Proxy propiedad
        /// </summary>
        public WebProxy Proxy { get { return proxy; } set { proxy = value; } }
        /// <summary>
        /// Credenciales de seguridad para la conexión
        /// </summary>
        NetworkCredential credentials;
        /// <summary>
        /// Credenciamales propiedad
        /// </summary>
        public NetworkCredential Credentials { get { return credentials; } set { credentials = value; } }
        /// <summary>
        /// FileStream de escritura en el disco duro
        /// </summary>
        private BufferedStream pfileWriter;
        private string sFile;
        /// <summary>
        /// Constructor de la clase
        /// </summary>
        /// <param name="url">Url a la que apunta la descarga</param>
        /// <param name="NameOnDisk">Nombre del fichero a guardar</param>
        public Download(string url, string NameOnDisk)
        {
            uriToResolve = url;
            nameOndisk = NameOnDisk;
        }
        /// <summary>
        /// Metodo que realiza la descarga
        /// </summary>
        /// <returns>Estado de la descarga</returns>
        public bool DownloadFile()
        {
            bool fileOK = false;
            int ibufferSize = 1024;
            // The buffer has one spare byte, but reads never ask for more than ibufferSize bytes.
            // The last element is never filled.
            byte[] mbuffer = new byte[ibufferSize + 1];
            int iBytesRead = 0;
            bool bOnTime = false;

            long iFileSize = 0;
            string filename = "";
            // Progress timing is measured in ticks. InformGap converts milliseconds to ticks by
            // multiplying by 10,000, so the default 2000 ms becomes 20,000,000 ticks between
            // progress events.
            long informtimemilisencons = 0;
            long downloaded = 0;

            while (!bOnTime)
            {
                WebResponse response = null;
                try
                {
                    try
                    {
                        HttpWebRequest request;
                        request = (HttpWebRequest)WebRequest.Create(uriToResolve);
                        request.Proxy = proxy;
                        request.AllowAutoRedirect = true;
                        request.Credentials = credentials;
                        request.Timeout = timeOut;
                        request.Method = method;


                        response = request.GetResponse();
                        string l_URI = null;
                        l_URI = response.ResponseUri.AbsolutePath;
                        int pos = l_URI.LastIndexOf("/");
                        // When the path has no segment after a leading slash (pos is 0 or -1),
                        // filename stays "" in the progress events.
                        if (pos > 0)
                            filename = l_URI.Substring(pos + 1);

                        bOnTime = true;
                        // ContentLength is -1 when the server sends no length. That value is then
                        // passed on as the file size.
                        long i = response.ContentLength;
                        iFileSize = i;

                        informtimemilisencons = DateTime.Now.Ticks;
                        //damos el primer aviso
                        CommunicateProgress(iFileSize, filename, 0, DownloadStatus.Initialize, uriToResolve);
                        //ponemos el fichero temporal del tipo tmp

                        sFile = nameOndisk;
                        if (File.Exists(sFile))
                            File.Delete(sFile);
                        // The final file is deleted before the work starts. This is needed because
                        // File.Move in endFileProcess throws if the destination already exists.
                        // The data goes to nameOndisk + "_tmp", so a partly written download never
                        // appears under the final name.
                        sFile = sFile + "_tmp";

                        if (File.Exists(sFile))
                            File.Delete(sFile);

                        //establecemos lo stream de lectur y escritura
                        Stream rStream = response.GetResponseStream();

                        // FileMode.CreateNew throws if the file exists, so the temp file must be
                        // deleted just above this line.
                        pfileWriter = new BufferedStream(new FileStream(sFile, FileMode.CreateNew, FileAccess.Write, FileShare.None));
                        BufferedStream responseStream = new BufferedStream(rStream);

                        //leemos la primera parte del fichero
                        iBytesRead = responseStream.Read(mbuffer, 0, ibufferSize);

                        downloaded = 0;
                        //mientras lo leido es mayor que cero
                        while (iBytesRead > 0)
                        {
                            //si ha pasado el intervalo indicado emitimos un evento
                            if ((DateTime.Now.Ticks - informtimemilisencons) > informGap)
                            {
                                CommunicateProgress(iFileSize, filename, downloaded, DownloadStatus.Download, uriToResolve);
                                informtimemilisencons = DateTime.Now.Ticks;
                            }
                            //escribimos en el fichero
                            downloaded += iBytesRead;
                            pfileWriter.Write(mbuffer, 0, iBytesRead);

                            //recalculamos el filesize
                            i -= iBytesRead;
                            //leemos la siguiente parte
                            iBytesRead = responseStream.Read(mbuffer, 0, ibufferSize);

                        }
                        fileOK = true;
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                }
                finally
                {
                    CloseWriter();
                    if (response != null)
                        response.Close();
                    // The outer loop runs exactly once, whether the body succeeds or throws. If it
                    // throws, the exception leaves the method after the writer and the response are
                    // closed, so endFileProcess and the End event are skipped.
                    bOnTime = true;
                }
            }
            // On success the temp file is renamed to nameOndisk. Otherwise the temp file is
            // deleted.
            endFileProcess(fileOK);

            CommunicateProgress(iFileSize, filename, downloaded, DownloadStatus.End, uriToResolve);
            if (bOnTime)
                return fileOK;
            else
                return false;
        }

        /// <summary>
        /// The end argument decides between keeping the temp file under its final name and
        /// discarding it. sFile must already point to the temp file.
        /// </summary>
        private void endFileProcess(bool end)
        {
            if (end)
                File.Move(sFile, nameOndisk);
            else
                File.Delete(sFile);
        }

        /// <summary>
        /// This may run more than once per download. Closing an already closed stream has no
        /// effect.
        /// </summary>
        private void CloseWriter()
        {
            if (pfileWriter != null)
                pfileWriter.Close();
        }

        public bool ResumableDownload()
        {
            return ResumableDownload(3);
        }


        /// <summary>
        /// Basandonos en la descarga normal añadimos pausado
        /// </summary>
        public bool ResumableDownload(int numberOfRetry)
        {
            int ibufferSize = 1024;
            byte[] mbuffer = new byte[ibufferSize + 1];
            int iBytesRead = 0;
            bool descargaOK = false;
            bool endDownload = false;
            long lTotalDownload = 0;
            long iData_Downloaded = 0;
            bool newDownload = true;

            long iFileSize = 0;
            long informtimemilisencons = 0;
            string filename = "";
            while (!descargaOK)
            {
                HttpWebRequest request = getRequest();
                WebResponse response = null;
                string l_URI = null;
                int iRetry = 0;
                while (iRetry < numberOfRetry && !endDownload)
                {
                    try
                    {
                        try
                        {
                            // Nothing has been received yet, so the attempt restarts from scratch
                            // rather than sending a range request.
                            if (lTotalDownload == 0)
                                newDownload = true;

                            if (newDownload)
                            {
                                // A writer left open by an earlier attempt that received nothing is
                                // closed, as its temp file is made again below.
                                CloseWriter();
                                // A request that has been sent once gives no new answer.
                                request = getRequest();
                                response = request.GetResponse();
                                l_URI = response.ResponseUri.AbsolutePath;
                                int pos = l_URI.LastIndexOf("/");
                                if (pos > 0)
                                {
                                    filename = l_URI.Substring(pos + 1);
                                }
                                sFile = nameOndisk;

                                if (File.Exists(sFile))
                                    File.Delete(sFile);
                                sFile = sFile + "_tmp";

                                iData_Downloaded = response.ContentLength;
                                iFileSize = iData_Downloaded;
                                informtimemilisencons = DateTime.Now.Ticks;
                                CommunicateProgress(iFileSize, filename, 0, DownloadStatus.Initialize, uriToResolve);



                                if (File.Exists(sFile))
                                    File.Delete(sFile);

                                pfileWriter = new System.IO.BufferedStream(new FileStream(sFile, FileMode.CreateNew, FileAccess.Write, FileShare.None));

                                newDownload = false;
                                // descargaOK becomes true once the first response has been
                                // received. The outer loop then ends after the inner retry loop
                                // finishes. The method's result comes from endDownload, not from
                                // this flag.
                                descargaOK = true;
                            }
                            else
                            {
                                // Every byte is already on disk. The continue still runs the
                                // finally block, which marks the download complete and closes the
                                // writer.
                                if (lTotalDownload == iFileSize)
                                {
                                    endDownload = true;
                                    continue;
                                }
                                request = request = getRequest();

                                int start = (int)lTotalDownload;
                                // The range asks for the remaining bytes only. For example, with a
                                // 10,000 byte file and 4,096 bytes written, it requests bytes 4096
                                // through 9999. These are appended to the same open writer.
                                // With no Content-Length the range is left open to the end.
                                if (iFileSize < 0)
                                    request.AddRange(start);
                                else
                                    request.AddRange(start, (int)iFileSize - 1);
                                response = request.GetResponse();

                            }
                            System.IO.BufferedStream rStream = new BufferedStream(response.GetResponseStream());

                            //leemos la primera parte del fichero
                            iBytesRead = rStream.Read(mbuffer, 0, ibufferSize);

                            //mientras lo leido es mayor que cero
                            iRetry = 0;
                            while (iBytesRead > 0)
                            {
                                //si ha pasado el intervalo indicado emitimos un evento
                                if ((DateTime.Now.Ticks - informtimemilisencons) > informGap)
                                {
                                    CommunicateProgress(iFileSize, filename, lTotalDownload, DownloadStatus.Download, uriToResolve);
                                    informtimemilisencons = DateTime.Now.Ticks;
                                }
                                //escribimos en el fichero
                                lTotalDownload += iBytesRead;
                                pfileWriter.Write(mbuffer, 0, iBytesRead);

                                //recalculamos el filesize
                                iData_Downloaded -= iBytesRead;
                                //leemos la siguiente parte
                                iBytesRead = rStream.Read(mbuffer, 0, ibufferSize);

                            }
                            // A server that sends no Content-Length gives the size only by ending
                            // the stream, so what arrived is the whole file.
                            if (iFileSize < 0)
                                iFileSize = lTotalDownload;
                        }
                        catch (Exception ex)
                        {
                            // Failures before the last allowed attempt are swallowed. The writer
                            // stays open so the next attempt can append to it. On the final
                            // attempt the writer is closed and the exception is rethrown.
                            if ((iRetry + 1) == numberOfRetry)
                            {
                                CloseWriter();
                                throw ex;
                            }
                        }
                    }
                    finally
                    {
                        // The download counts as complete only when the bytes written equal the
                        // reported ContentLength, or all the stream held when none was reported.
                        if (response != null && lTotalDownload == iFileSize)
                        {
                            endDownload = true;
                            CloseWriter();
                        }
                        else
                            endDownload = false;
                        if (response != null)
                            response.Close();

                        iRetry++;
                        if (!endDownload)
                        {
                            // The wait is 5 seconds after every attempt that did not complete.
                            System.Threading.Thread.Sleep(1000 * 5);
                        }
                    }
                }
                // The writer is closed even if the retries ran out without completing.
                CloseWriter();
            }
            // The temp file is renamed only when every byte arrived. Otherwise it is deleted.
            endFileProcess(endDownload);


            CommunicateProgress(iFileSize, filename, lTotalDownload, DownloadStatus.End, uriToResolve);
            // True only if a first response was received and all bytes were written.
            if (descargaOK)
                return endDownload;
            else
                return false;

        }
        /// <summary>
        /// Devuelve la petición
        /// </summary>
        private HttpWebRequest getRequest()
        {
            //Creamos la petición
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uriToResolve);
            request.Proxy = proxy;
            request.AllowAutoRedirect = true;
            request.Credentials = credentials;
            request.Timeout = timeOut;
            request.Method = method;
            return request;
        }
        private void CommunicateProgress(long fileSizeInBytes, string fileName, long bytesDownload, DownloadStatus downloadStatus, string uriToResolve)
        {
            // With no subscribers, no event arguments are built.
            if (OnDownloadProgress != null)
            {
                DownLoadFileEventArgs eventArgs =
                new DownLoadFileEventArgs(fileSizeInBytes, fileName, bytesDownload, downloadStatus);
                eventArgs.RequestMethod = method;
                eventArgs.Url = uriToResolve;

                // The handler runs on the downloading thread and delays the transfer until it
                // returns.
                OnDownloadProgress(this, eventArgs);
            }
        }
    }

    /// <summary>
    /// ARGUMENTOS QUE RETORNA EL EVENTO OndownLoadProgress
    /// </summary>
    public class DownLoadFileEventArgs : EventArgs
    {
        /// <summary>
        /// Declaramos el file size
        /// </summary>
        long fileSize;
        /// <summary>
        /// Nombre del fichero
        /// </summary>
        string filename;
        /// <summary>
        /// Bytes descargados
        /// </summary>
        long bytesdownload;
        /// <summary>
        /// Estado de descarga 
        /// </summary>
        private DownloadStatus status;
        private string url;
        private string requestMethod;
        /// <summary>
        /// Metodo usado en la petición
        /// </summary>
        public string RequestMethod { get { return requestMethod; } set { requestMethod = value; } }
        /// <summary>
        /// Url usada en la descarga
        /// </summary>
        public string Url { get { return url; } set { url = value; } }
        /// <summary>
        /// ESTADO DE LA DESCARGA
        /// </summary>
        public DownloadStatus Status
        {
            get
            {
                return status;
            }
            set
            {
                status = value;
            }
        }

        /// <summary>
        /// PROPIEDAD FILE SIZE EN BYTES
        /// </summary>
        public long FileSize
        {
            get
            {
                return fileSize;
            }
            set
            {
                fileSize = value;
            }
        }

        /// <summary>
        /// NOMBRE DEL FICHERO DONDE SE VA A GUARDAR
        /// </summary>
        public string Filename
        {
            get
            {
                return filename;
            }
            set
            {
                filename = value;
            }
        }

        /// <summary>
        /// CONSTRUCTOR DE LA CLASE
        /// </summary>
        public DownLoadFileEventArgs()
        {
        }
        /// <summary>
        /// CONSTRUCTOR DE CLASE
        /// </summary>
        /// <param name="FileSize">TAMAÑO DEL FICHERO </param>
        /// <param name="Filename">NOMBRE DEL FICHERO A DESCARGAR</param>
        /// <param name="BytesDownload">BYTES DESCARGADOS</param>
        /// <param name="Status">ESTADO DE LA DESCARGA</param>
        public DownLoadFileEventArgs(long FileSize, string Filename, long BytesDownload, DownloadStatus Status)
        {
            fileSize = FileSize;
            filename = Filename;
            bytesdownload = BytesDownload;
            status = Status;
        }

        /// <summary>
        /// BYTES DESCARGADOS
        /// </summary>
        public long BytesDownload
        {
            get
            {
                return bytesdownload;
            }
            set
            {
                bytesdownload = value;
            }
        }
    }
    /// <summary>
    /// ESTADOS DE LA DESCARGA
    /// </summary>
    public enum DownloadStatus
    {
        /// <summary>
        /// Inicializando 
        /// </summary>
        Initialize,
        /// <summary>
        /// Descargando
        /// </summary>
        Download,
        /// <summary>
        /// Finalizado
        /// </summary>
        End
    }
    internal class DoubleKey
    {
        internal Object item1;
        internal Object item2;
        internal DoubleKey(Object v1, Object v2)
        {
            item1 = v1;
            item2 = v2;
        }
        public override bool Equals(Object obj)
        {
            // The argument must be a DoubleKey, and both parts of each key must be non-null.
            // Otherwise the cast or the Equals call throws.
            DoubleKey b = (DoubleKey)obj;
            return (b.item1.Equals(item1) && b.item2.Equals(item2));
        }
        public override int GetHashCode()
        {
            // The second hash is weighted, so key order matters. With part hashes 1 and 2, (1,2)
            // gives 1 + 226 = 227, while (2,1) gives 2 + 113 = 115. Overflow wraps around in the
            // default unchecked context.
            return (item1.GetHashCode() + item2.GetHashCode() * 113);
        }
    }
    /// <summary>
    /// A map keyed by an ordered pair of objects, stored as DoubleKey entries in a Hashtable.
    /// </summary>
    public class DoubleKeyHash
    {
        private Hashtable items;
        public DoubleKeyHash(int capacity)
        {
            items = new Hashtable(capacity);
        }

        public void Add(Object key1, Object key2, Object valor)
        {
            DoubleKey c = new DoubleKey(key1, key2);
            // Adding an existing pair replaces its value instead of throwing, as Hashtable.Add
            // would.
            if (items.ContainsKey(c))
                items[c] = valor;
            else
                items.Add(c, valor);
        }

        public Object Get(Object key1, Object key2)
        {
            DoubleKey c = new DoubleKey(key1, key2);
            // The Hashtable indexer returns null for a missing pair.
            return items[c];
        }

        public Object Get(Object key1, Object key2, Object defaultValue)
        {
            Object value = this.Get(key1, key2);
            // A pair stored with a null value cannot be told apart from a missing pair, so both
            // return defaultValue.
            if (value != null)
                return value;
            else
                return defaultValue;
        }

        public void Remove(Object key1, Object key2)
        {
            DoubleKey c = new DoubleKey(key1, key2);
            // Only pairs with a non-null value are removed.
            if (items[c] != null) items.Remove(c);
        }
    }



    /// <summary>
    /// Delegado de descarga nueva para poder reanudar en descarga incompleta
    /// </summary>
    public delegate void DownloadProgress(object sender, DownLoadFileEventArgs e);
    public delegate void RaiseStatus(long FileSize, bool started);
}
