/*
 * Reads and writes a binary map file made of a bounding rectangle, two identifier strings, a
 * header string and an embedded XProyecto, followed by counted sections of arcs, texts, islands,
 * enclosures and, when the header's major version is 2 or more, polylines. Before any object is
 * read, reading builds per-layer and per-theme wrappers from the project, because object readers
 * such as XPoliLinea.ReadFrom look up their theme in this map's Temas. In the file, objects refer
 * to each other by 1-based positions. Reading therefore keeps arrays indexed by position, and
 * writing assigns IPos to every object before it writes any reference. Both directions report
 * progress through Notify with Begin, Progress and End actions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ZenlaVo.Common.Vector.DDM.DinaMapTypes
{
    /// <summary>
    /// The map extent lives in the inherited X1, Y1, X2, Y2 rectangle. The full WriteTo recomputes
    /// it from the contents before writing it.
    /// </summary>
    public class XMapa : XRect
    {

        /// <summary>
        /// Starts with an empty delegate, so OnNotification can raise the event without a null
        /// check even when no handler is attached.
        /// </summary>
        public event EventHandler<XMapa.NotifyEventArgs> Notify = delegate { };

        public string IDM { get; private set; }
        public string IDM1 { get; private set; }

        /// <summary>
        /// Parsed from the header string. ReadFrom sets it from the file, and the full WriteTo sets
        /// it from the header it chooses. A major version of 2 or more turns on the polyline count
        /// and the polyline section.
        /// </summary>
        Version m_version;

        /// <summary>
        /// Creates empty collections so the map can be used before any project is attached.
        /// SetProyect replaces both collections.
        /// </summary>
        public XMapa()
        {
            Capas = new SortedList<int, XCapa>();
            Temas = new SortedList<int, XTema>();
        }

        /// <summary>
        /// Builds one XCapa per project layer and one XTema per project theme, each keyed by the
        /// project's ID and linked back to this map. It then records, for each layer, the IDs of
        /// every layer that shares one of its themes. Pry is assigned before the null check.
        /// </summary>
        private void SetProyect(XProyecto pry)
        {
            Pry = pry;
            if (pry == null)
            {
                throw new ArgumentException("No hay proyecto", "pry");
            }

            //añadimos las capas
            Capas = new SortedList<int, XCapa>();                    
            // SortedList.Add throws if two project layers share an ID. The same applies to themes
            // below.
            foreach (var item in pry.Capas.Values)
            {
                XCapa lyr = new XCapa(item, this);
                Capas.Add(item.ID, lyr);
            }

            //añadimos los temas
            Temas = new SortedList<int, XTema>();
            foreach (var item in pry.Temas.Values)
            {
                var theme = new XTema(item, this);
                Temas.Add(item.ID, theme);
            }

            //nos informamos mutuamente de los temas relacionados
            foreach (var lyr in Capas.Values)
            {
                foreach (var item in lyr.Temas)
                {
                    foreach (var rltd in item.Capas)
                    {
                        // The Contains check keeps CapasRelated free of repeats when several
                        // themes name the same layer.
                        if (!lyr.CapasRelated.Contains(rltd.ID))
                        {
                            lyr.CapasRelated.Add(rltd.ID);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns null until Open has set FileName.
        /// </summary>
        public override string ToString()
        {
            return FileName;
        }
        #region Propiedades

        public XProyecto Pry { get; private set; }
        public string FileName { get; private set; }

        /// <summary>
        /// Not read or written by this class.
        /// </summary>
        public int IDMapa { get; set; }

        public SortedList<int, XCapa> Capas { get; private set; }
        public SortedList<int, XTema> Temas { get; private set; }

        #endregion
        #region Lectura

        /// <summary>
        /// Opens the file read-only and reads its strings as ISO-8859-1. FileName is set before
        /// ReadFrom so that the progress events raised while reading carry it.
        /// </summary>
        public void Open(string fileName)
        {
            Encoding enc = Encoding.GetEncoding("ISO-8859-1");
            using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            using (BinaryReader br = new BinaryReader(fs, enc))
            {
                FileName = fileName;
                ReadFrom(br);
            }
        }

        /// <summary>
        /// Returns only the embedded project without reading any objects. It skips the four extent
        /// doubles and the two identifier strings, then keeps the map's header string as the
        /// project's Header.
        /// </summary>
        public static XProyecto ExtractProyect(string ddm)
        {
            Encoding enc = Encoding.GetEncoding("ISO-8859-1");
            using (FileStream fs = new FileStream(ddm, FileMode.Open, FileAccess.Read))
            using (BinaryReader br = new BinaryReader(fs, enc))
            {
                br.ReadDouble();
                br.ReadDouble();
                br.ReadDouble();
                br.ReadDouble();
                br.ReadString();
                br.ReadString();
                string cabecera = br.ReadString();
                XProyecto pry = new XProyecto();
                pry.ReadFrom(br);
                pry.Header = cabecera;
                return pry;
            }
        }


        /// <summary>
        /// The field order here must match the full WriteTo: extent, IDM, IDM1, header, project,
        /// objects. If a project is already attached, the file type taken from the header must
        /// match the type of that project's Header, otherwise this throws. Objects are read when no
        /// project was attached, in which case the file's project is adopted, or when the attached
        /// project passes CheckCompatible against the file's project.
        /// </summary>
        public void ReadFrom(BinaryReader br)
        {
            this.X1 = br.ReadDouble();
            this.Y1 = br.ReadDouble();
            this.X2 = br.ReadDouble();
            this.Y2 = br.ReadDouble();
            IDM = br.ReadString();
            IDM1 = br.ReadString();
            string cabecera = br.ReadString();

            if (Pry != null && Global.TipoFichero(cabecera) != Global.TipoDM(Pry.Header))
            {
                throw new ArgumentException("Tipo de fichero incorrecto");
            }
            m_version = Global.VersionFichero(cabecera);

            XProyecto pry = new XProyecto();
            pry.ReadFrom(br);

            if (Pry == null)
            {
                SetProyect(pry);
                LeeObjetos(br);
            }
            else if (Pry.CheckCompatible(pry, out string reason))
            {
                LeeObjetos(br);
            }
        }

        /// <summary>
        /// Each stored count is one more than the number of items, because position 0 is never
        /// filled and every loop starts at 1. For example, maxa = 4 means arcs at positions 1 to 3.
        /// The sections must be read in the order arcs, texts, islands, enclosures, polylines,
        /// since later sections refer back to earlier ones by position.
        /// </summary>
        private void LeeObjetos(BinaryReader br)
        {
            int maxa = LeeNumero(br);
            int maxt = LeeNumero(br);
            int maxi = LeeNumero(br);
            int maxr = LeeNumero(br);
            // Files below major version 2 have no polyline count. The value 1, meaning zero
            // polylines, keeps the MaxItems arithmetic consistent.
            int maxp = 1;
            if (m_version.Major >= 2)
            {
                maxp = LeeNumero(br);
            }

            // Subtracting 5 removes the +1 from each of the five counts. With maxa=4, maxt=3,
            // maxr=2, maxi=1, maxp=1, MaxItems is 11 - 5 = 6, which is 3 arcs + 2 texts + 1
            // enclosure.
            NotifyEventArgs arg = new NotifyEventArgs { FileName = FileName, Action = NotifyAction.BeginReadDDM, MaxItems = maxa + maxt + maxr + maxi + maxp - 5 };
            OnNotification(arg);
            try
            {
                arg.Action = NotifyAction.ProgressReadDDM;
                // Enclosures are created empty at positions 1 to maxr-1 before islands are read,
                // because an island's parent is stored as an enclosure position. The enclosure
                // data itself is filled in later into these same objects.
                var ridx = new XRecin[maxr];
                for (int i = 1; i < maxr; i++)
                {
                    ridx[i] = new XRecin(this);
                }

                var aidx = new XArco[maxa];
                for (int i = 1; i < maxa; i++)
                {
                    arg.CurrentItem++; OnNotification(arg);
                    var arco = new XArco(this);
                    aidx[i] = arco;
                    arco.ReadFrom(br);
                    arco.ReIndexa();
                }

                var tidx = new XTexto[maxt];
                for (int i = 1; i < maxt; i++)
                {
                    arg.CurrentItem++; OnNotification(arg);
                    XTexto txt = new XTexto(this);
                    tidx[i] = txt;
                    txt.ReadFrom(br);
                    txt.ReIndexa();
                    // A text that starts with '#' and belongs to a layer with themes is attached
                    // as an attribute of the first arc whose points include the text's point. All
                    // arcs are already loaded at this point, since the arc section precedes the
                    // text section.
                    if (txt.Texto.StartsWith("#") && txt.Capa.Temas.Count > 0)
                    {
                        for (int j = 1; j < maxa; j++)
                        {
                            var arco = aidx[j];
                            if (arco.IndexOfPoint(txt.Punto) != -1)
                            {
                                txt.AtributoDe(arco);
                                break;
                            }
                        }
                    }
                }

                var iidx = new XIsla[maxi];
                for (int i = 1; i < maxi; i++)
                {
                    arg.CurrentItem++; OnNotification(arg);
                    // Counts boundary references that resolve to an empty slot (position 0, which
                    // LeeIndice accepts). The island is reindexed only if there are none.
                    int fails = 0;
                    var isla = new XIsla(this);
                    iidx[i] = isla;
                    isla.ReadFrom(br);
                    int naps = LeeNumero(br);
                    for (int j = 0; j < naps; j++)
                    {
                        // The node value is read raw and is not range-checked. It selects which of
                        // the arc's ListPolig lists receives the polygon.
                        int ndx = br.ReadInt32();
                        int idx = LeeIndice(br, aidx.Length);
                        var arco = aidx[idx];
                        XArcPol ap = new XArcPol(ndx, arco);
                        isla.Inserta(ap);
                        if (arco != null)
                        {
                            arco.ListPolig[ap.Nodo].Add(isla);
                        }
                        else
                        {
                            fails++;
                        }
                    }
                    if (fails == 0)
                    {
                        isla.ReIndexa();
                    }
                    // The writer stores -1 for no parent. Any value from 0 upward indexes ridx,
                    // where 0 yields null.
                    int padre = br.ReadInt32();
                    if (padre >= 0)
                    {
                        if (padre >= ridx.Length)
                        {
                            throw new InvalidDataException("Índice fuera de rango en el mapa");
                        }
                        isla.Padre = ridx[padre];
                    }
                }

                // Fills the enclosures pre-created in ridx, so the island Padre links set above
                // now point to complete objects.
                for (int i = 1; i < maxr; i++)
                {
                    arg.CurrentItem++; OnNotification(arg);
                    int fails = 0;
                    var recin = ridx[i];
                    recin.ReadFrom(br);
                    int num = LeeNumero(br);
                    for (int j = 0; j < num; j++)
                    {
                        int ndx = br.ReadInt32();
                        int idx = LeeIndice(br, aidx.Length);
                        var arco = aidx[idx];
                        XArcPol ap = new XArcPol(ndx, arco);
                        recin.Inserta(ap);
                        if (arco != null)
                        {
                            arco.ListPolig[ap.Nodo].Add(recin);
                        }
                        else
                        {
                            fails++;
                        }
                    }
                    // Stored as an Int32 in which any nonzero value means true. The writer emits 1
                    // or 0.
                    recin.Etiq = br.ReadInt32() != 0;
                    num = LeeNumero(br);
                    for (int j = 0; j < num; j++)
                    {
                        // Links each label text both ways: the enclosure lists the text, and the
                        // text's Recinto points back to the enclosure.
                        int idx = LeeIndice(br, tidx.Length);
                        XTexto etq = tidx[idx];
                        recin.ListEtiq.Add(etq);
                        etq.Recinto = (XRecin)recin;
                    }

                    num = LeeNumero(br);
                    for (int j = 0; j < num; j++)
                    {
                        // Each island listed here gets this enclosure as its Padre, replacing
                        // whatever its own parent field set.
                        int idx = LeeIndice(br, iidx.Length);
                        XIsla isl = iidx[idx];
                        recin.ListIslas.Add(isl);
                        isl.Padre = recin;
                    }
                    if (fails == 0)
                    {
                        recin.ReIndexa();
                    }
                }
                // Each polyline holds its labels, then segments of node, arc position and segment
                // labels. Every segment label's Arco and every segment arc's PoliLinea are pointed
                // back at the segment's arc and polyline.
                if (m_version.Major >= 2)
                {
                    var poliidx = new XPoliLinea[maxp];
                    for (int i = 1; i < maxp; i++)
                    {
                        arg.CurrentItem++; OnNotification(arg);
                        var poli = new XPoliLinea(this);
                        poliidx[i] = poli;
                        poli.ReadFrom(br);
                        int num = LeeNumero(br);
                        for (int j = 0; j < num; j++)
                        {
                            int idx = LeeIndice(br, tidx.Length);
                            XTexto etq = tidx[idx];
                            poli.ListEtiq.Add(etq);
                            etq.PoliLinea = poli;
                        }

                        int nsegs = LeeNumero(br);
                        for (int k = 0; k < nsegs; k++)
                        {
                            int ndx = br.ReadInt32();
                            int idx = LeeIndice(br, aidx.Length);
                            var arco = aidx[idx];
                            XArcPolPL ap = new XArcPolPL(ndx, arco);
                            int net = LeeNumero(br);
                            for (int j = 0; j < net; j++)
                            {
                                int idx2 = LeeIndice(br, tidx.Length);
                                XTexto etq = tidx[idx2];
                                ap.LpEtiq.Add(etq);
                                etq.Arco = arco;
                            }
                            poli.Inserta(ap);
                            arco.PoliLinea = poli;
                        }
                        poli.ReIndexa();
                    }
                }

                // Any bytes left after the last section raise an exception, so the counts must
                // account for the whole file.
                long len = br.BaseStream.Position;
                long flen = br.BaseStream.Length;
                if (len < flen)
                {
                    throw new Exception("Lectura incompleta del mapa");
                }
            }
            finally
            {
                arg.Action = NotifyAction.EndReadDDM;
                OnNotification(arg);
            }
        }

        /// <summary>
        /// Rejects negative counts. On seekable streams it also rejects counts larger than the
        /// number of bytes left. For example, 500 items with 100 bytes remaining throws before any
        /// array is allocated.
        /// </summary>
        private static int LeeNumero(BinaryReader br)
        {
            int num = br.ReadInt32();
            if (num < 0 || (br.BaseStream.CanSeek && num > br.BaseStream.Length - br.BaseStream.Position))
            {
                throw new InvalidDataException("Número de elementos incorrecto en el mapa");
            }
            return num;
        }

        /// <summary>
        /// Accepts positions 0 to max-1. Position 0 passes the check even though that slot is
        /// always empty.
        /// </summary>
        private static int LeeIndice(BinaryReader br, int max)
        {
            int idx = br.ReadInt32();
            if (idx < 0 || idx >= max)
            {
                throw new InvalidDataException("Índice fuera de rango en el mapa");
            }
            return idx;
        }
        #endregion
        #region Escritura
        public long IDMAX { get; internal set; }

        /// <summary>
        /// Recomputes the extent, then picks header 3.50 if any theme has Arcos topology, otherwise
        /// 1.02. m_version is set from that header before the counts, so the polyline count and
        /// section appear only for the 3.50 header.
        /// </summary>
        public void WriteTo(BinaryWriter bw)
        {
            //si es superior a la version 1.02 deberemos escribir la cabecera en version que contenga las poliLineas
            RecalculaMape();
            bw.Write(X1);
            bw.Write(Y1);
            bw.Write(X2);
            bw.Write(Y2);
            bw.Write(IDM);
            bw.Write(IDM1);
            bool uselinepolig = false;
            foreach (var tema in Temas.Values)
            {
                if (tema.DdmTema.Topo == Topologia.Arcos)
                {
                    uselinepolig = true;
                    break;
                }
            }
            string cabecera = "DinaMap:3.50";
            if (uselinepolig == false)
            {
                cabecera = "DinaMap:1.02";
            }

            m_version = Global.VersionFichero(cabecera);
            bw.Write(cabecera);

            Pry.WriteTo(bw);

            // Each count starts at 1 to match the reader's +1 convention. Arcs and texts are
            // numbered across all layers in Capas order. Islands, enclosures and polylines each
            // have their own counter that also starts at 1.
            int maxa = 1;
            int maxt = 1;
            int maxr = 1;
            int maxi = 1;
            int ipa = 1;
            int ipt = 1;
            foreach (var lyr in this.Capas.Values)
            {
                var arcs = lyr.IxA.QueryAll();
                maxa += arcs.Count;
                foreach (XArco a in arcs)
                {
                    a.IPos = ipa++;
                }
                var txts = lyr.IxT.QueryAll();
                maxt += txts.Count;
                foreach (XTexto t in txts)
                {
                    t.IPos = ipt++;
                }
            }

            int maxa2 = 1;
            int maxt2 = 1;
            int maxi2 = 1;
            int maxp2 = 1;

            foreach (var tema in this.Temas.Values)
            {
                var islas = tema.IxI.QueryAll();
                maxi += islas.Count;
                foreach (XIsla i in islas)
                {
                    i.IPos = maxi2++;
                }
                var recs = tema.IxR.QueryAll();
                maxr += recs.Count;
                foreach (XRecin r in recs)
                {
                    r.IPos = maxa2++;
                }
                if (m_version.Major >= 2)
                {
                    var polis = tema.IxP.QueryAll();
                    maxp2 += polis.Count;
                    foreach (XPoliLinea p in polis)
                    {
                        p.IPos = maxt2++;
                    }
                }
            }

            // Subtracting 4 removes the +1 from the four main counts. With 3 arcs, 2 texts, 0
            // islands and 1 enclosure, the total is 4+3+1+2-4 = 6.
            int totalrecords = maxa + maxt + maxi + maxr - 4;

            if (m_version.Major >= 2)
            {
                totalrecords += maxp2 - 1;
            }

            NotifyEventArgs arg = new NotifyEventArgs { FileName = FileName, Action = NotifyAction.BeginWriteDDM, MaxItems = totalrecords };
            OnNotification(arg);
            try
            {
                arg.Action = NotifyAction.ProgressWriteDDM;
                // These counts must be written in the order the reader reads them: arcs, texts,
                // islands, enclosures, then polylines.
                bw.Write(maxa);
                bw.Write(maxt);
                bw.Write(maxi);
                bw.Write(maxr);
                if (m_version.Major >= 2)
                {
                    bw.Write(maxp2);
                }
                // Items are written by querying the same collections in the same order used when
                // IPos was assigned. Each item's file position matches its IPos only if QueryAll
                // returns the same order both times.
                foreach (var lyr in this.Capas.Values)
                {
                    foreach (XArco a in lyr.IxA.QueryAll())
                    {
                        arg.CurrentItem++; OnNotification(arg);
                        a.WriteTo(bw);
                    }
                }

                foreach (var lyr in this.Capas.Values)
                {
                    foreach (XTexto t in lyr.IxT.QueryAll())
                    {
                        arg.CurrentItem++; OnNotification(arg);
                        t.WriteTo(bw);
                    }
                }
                foreach (var tema in this.Temas.Values)
                {
                    foreach (XIsla i in tema.IxI.QueryAll())
                    {
                        arg.CurrentItem++; OnNotification(arg);
                        i.WriteTo(bw);
                        bw.Write(i.ListArcPol.Count);
                        foreach (var ap in i.ListArcPol)
                        {
                            bw.Write(ap.Nodo);
                            bw.Write(ap.Arco.IPos);
                        }
                        // Writing -1 for no parent matches the reader's padre >= 0 test.
                        if (i.Padre != null)
                        {
                            bw.Write(i.Padre.IPos);
                        }
                        else
                        {
                            bw.Write(-1);
                        }
                    }
                }

                foreach (var tema in this.Temas.Values)
                {
                    foreach (XRecin r in tema.IxR.QueryAll())
                    {
                        arg.CurrentItem++; OnNotification(arg);
                        r.WriteTo(bw);

                        bw.Write(r.ListArcPol.Count);
                        foreach (var ap in r.ListArcPol)
                        {
                            bw.Write(ap.Nodo);
                            bw.Write(ap.Arco.IPos);
                        }

                        int etqr = r.Etiq ? 1 : 0;
                        bw.Write(etqr);
                        bw.Write(r.ListEtiq.Count);
                        foreach (var e in r.ListEtiq)
                        {
                            bw.Write(e.IPos);
                        }

                        bw.Write(r.ListIslas.Count);
                        foreach (var i in r.ListIslas)
                        {
                            bw.Write(i.IPos);
                        }
                    }
                }
                if (m_version.Major >= 2)
                {
                    foreach (var tema in this.Temas.Values)
                    {
                        foreach (XPoliLinea p in tema.IxP.QueryAll())
                        {
                            arg.CurrentItem++; OnNotification(arg);
                            p.WriteTo(bw);
                            bw.Write(p.ListEtiq.Count);
                            foreach (var e in p.ListEtiq)
                            {
                                bw.Write(e.IPos);
                            }

                            bw.Write(p.ListArcPolPL.Count);
                            foreach (var ap in p.ListArcPolPL)
                            {
                                bw.Write(ap.Nodo);
                                bw.Write(ap.Arco.IPos);
                                bw.Write(ap.LpEtiq.Count);
                                foreach (var e in ap.LpEtiq)
                                {
                                    bw.Write(e.IPos);
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                arg.Action = NotifyAction.EndWriteDDM;
                OnNotification(arg);
            }
        }
        /// <summary>
        /// Writes a standalone 1.02 file that holds only the given enclosure with its boundary
        /// arcs, labels and islands. The extent comes from the enclosure and the given idm replaces
        /// IDM. It overwrites IPos on the shared arcs, texts, islands and enclosure, and the full
        /// WriteTo reassigns these before using them.
        /// </summary>
        public void WriteTo(BinaryWriter bw, XProyecto proyecto, string idm, XRecin recinto)
        {
            bw.Write(recinto.X1);
            bw.Write(recinto.Y1);
            bw.Write(recinto.X2);
            bw.Write(recinto.Y2);
            bw.Write(idm);
            bw.Write(this.IDM1);
            bw.Write("DinaMap:1.02"); //los recintos los tratamos como poligonos nodo 1.02.
            proyecto.WriteTo(bw);

            // Keyed by arc ID so that an arc used by both the enclosure and an island, or used
            // twice, is written only once. The same Values collection is used both for numbering
            // and for writing, so the positions match.
            var arcs = new Dictionary<int, XArco>();
            foreach (XArcPol arcpol in recinto.ListArcPol)
            {
                if (!arcs.ContainsKey(arcpol.Arco.ID))
                {
                    arcs.Add(arcpol.Arco.ID, arcpol.Arco);
                }
            }
            foreach (XIsla isla in recinto.ListIslas)
            {
                foreach (XArcPol arcpol in isla.ListArcPol)
                {
                    if (!arcs.ContainsKey(arcpol.Arco.ID))
                    {
                        arcs.Add(arcpol.Arco.ID, arcpol.Arco);
                    }
                }
            }

            var larcs = arcs.Values;
            int maxa = 1 + larcs.Count;
            int p = 1;
            foreach (var arco in larcs)
            {
                arco.IPos = p++;
            }
            int maxt = 1 + recinto.ListEtiq.Count;
            int q = 1;
            foreach (var txt in recinto.ListEtiq)
            {
                txt.IPos = q++;
            }
            int maxi = 1 + recinto.ListIslas.Count;
            int rr = 1;
            foreach (var isla in recinto.ListIslas)
            {
                isla.IPos = rr++;
            }

            // This is the fourth count, which the reader takes as the enclosure count for a 1.02
            // header. The value 2 means one enclosure at position 1, matching recinto.IPos.
            // MaxItems counts items: 3 arcs, 1 label and 0 islands give 4+2+1+2-4 = 5.
            int maxp = 2;

            int maxr = 1;
            recinto.IPos = maxr++;

            NotifyEventArgs arg = new NotifyEventArgs { FileName = FileName, Action = NotifyAction.BeginWriteDDM, MaxItems = maxa + maxt + maxi + maxp - 4 };

            OnNotification(arg);
            try
            {
                arg.Action = NotifyAction.ProgressWriteDDM;
                bw.Write(maxa);
                bw.Write(maxt);
                bw.Write(maxi);
                bw.Write(maxp);
                foreach (var a in larcs)
                {
                    arg.CurrentItem++; OnNotification(arg);
                    a.WriteTo(bw);
                }
                foreach (var t in recinto.ListEtiq)
                {
                    arg.CurrentItem++; OnNotification(arg);
                    t.WriteTo(bw);
                }

                foreach (var i in recinto.ListIslas)
                {
                    arg.CurrentItem++; OnNotification(arg);
                    i.WriteTo(bw);
                    bw.Write(i.ListArcPol.Count);
                    foreach (var ap in i.ListArcPol)
                    {
                        bw.Write(ap.Nodo);
                        bw.Write(ap.Arco.IPos);
                    }
                    if (i.Padre != null)
                    {
                        bw.Write(i.Padre.IPos);
                    }
                    else
                    {
                        bw.Write(-1);
                    }
                }

                arg.CurrentItem++; OnNotification(arg);
                recinto.WriteTo(bw);
                bw.Write(recinto.ListArcPol.Count);
                foreach (var ap in recinto.ListArcPol)
                {
                    bw.Write(ap.Nodo);
                    bw.Write(ap.Arco.IPos);
                }

                int etqr = recinto.Etiq ? 1 : 0;
                bw.Write(etqr);
                bw.Write(recinto.ListEtiq.Count);
                foreach (var e in recinto.ListEtiq)
                {
                    bw.Write(e.IPos);
                }

                bw.Write(recinto.ListIslas.Count);
                foreach (var i in recinto.ListIslas)
                {
                    bw.Write(i.IPos);
                }
            }
            finally
            {
                arg.Action = NotifyAction.EndWriteDDM;
                OnNotification(arg);
            }
        }

        #endregion

        #region privados
        /// <summary>
        /// Builds the extent as the union of the envelopes of every arc and text across all layers.
        /// An empty map falls back to 0,0 to 1000,1000.
        /// </summary>
        private void RecalculaMape()
        {
            ZenlaVo.Common.Types.Geometry.DoubleBox mbb = null;
            foreach (var lyr in this.Capas.Values)
            {
                var arcs = lyr.IxA.QueryAll();
                foreach (XArco a in arcs)
                {
                    if (mbb == null)
                    {
                        mbb = a.Envelope;
                    }
                    else
                    {
                        mbb.Expand(a.Envelope);
                    }
                }
                var txts = lyr.IxT.QueryAll();
                foreach (XTexto t in txts)
                {
                    if (mbb == null)
                    {
                        mbb = t.Envelope;
                    }
                    else
                    {
                        mbb.Expand(t.Envelope);
                    }
                }
            }
            if (mbb == null)
            {
                mbb = new ZenlaVo.Common.Types.Geometry.DoubleBox(0, 0, 1000, 1000);
            }

            X1 = mbb.XMin;
            Y1 = mbb.YMin;
            X2 = mbb.XMax;
            Y2 = mbb.YMax;
        }

        #endregion

        protected void OnNotification(XMapa.NotifyEventArgs arg)
        {
            Notify(this, arg);
        }

        public enum NotifyAction
        {
            BeginReadDDM,
            ProgressReadDDM,
            EndReadDDM,
            BeginWriteDDM,
            ProgressWriteDDM,
            EndWriteDDM
        }

        /// <summary>
        /// One instance is reused and changed for every notification in a read or write.
        /// CurrentItem is incremented before each progress event, so the first progress event
        /// reports 1.
        /// </summary>
        public class NotifyEventArgs : EventArgs
        {
            public string FileName { get; set; }
            public NotifyAction Action { get; set; }
            public int CurrentItem { get; set; }
            public int MaxItems { get; set; }
        }

    }
}
