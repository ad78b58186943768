using System;
using System.Data;
using System.Collections.Generic;
using System.Collections;
using Bratetia.Geometry;
using Bratetia.Data;
using Bratetia;
using Bratetia.DataModel;
using Bratetia.DataModel.InfoOperations;

namespace Bratetia.DataModel
{
  ///<summary>
  ///El módulo <b>editor</b> contiene un conjunto de funciones que realizan las operaciones de edición.
  ///</summary>
  public class Editor
  {
    readonly private DinaNetDataModel dataModel;
    private InfoSplitWithTolerance infoSplitWT;

    public InfoSplitWithTolerance InfoSplitWT
    {      
        set { infoSplitWT = value; }
        get {
            if (infoSplitWT == null)
                infoSplitWT = new InfoSplitWithTolerance();
            return infoSplitWT;                
        }

    }

    public class RestringirEditabilidadArgs : EventArgs
    {
        private bool restringirEditabilidad;

        public bool RestringirEditabilidad
        {
        get { return restringirEditabilidad; }
        set { restringirEditabilidad = value; }
        }

        public RestringirEditabilidadArgs(bool restringirEditabilidad)
        {
            this.RestringirEditabilidad = restringirEditabilidad;
        }

    }

    public delegate bool EditAllowedEventHandler(IGeometry ig);
    public delegate void RestringirEditabilidad(object sender, RestringirEditabilidadArgs e);

    /// <summary>
    /// Both static events start with a no-op or always-true handler, so they can be invoked without
    /// a null check.
    /// </summary>
    private static RestringirEditabilidad restringirEditabilidadHandler = delegate { return; };
        public static event RestringirEditabilidad OnRestringirEditabilidad
        {
            add { restringirEditabilidadHandler = restringirEditabilidadHandler + value; }
            remove { restringirEditabilidadHandler = restringirEditabilidadHandler - value; }
        }

    private static EditAllowedEventHandler editAllowedHandler = delegate(IGeometry ig) { return true; };
    public static event EditAllowedEventHandler EditAllowedEvent
    {
      add { editAllowedHandler = editAllowedHandler + value; }
      remove { editAllowedHandler = editAllowedHandler - value; }
    }



    ///<summary>
    /// Constructor de la clase.
    ///</summary>
    /// <param name="dataModel">Modelo de datos con el que trabaja este objeto.</param>
    internal Editor(DinaNetDataModel dataModel)
    {
      this.dataModel = dataModel;
    }

    ///<summary>
    /// Método que toma un <seealso cref="XPointCollection">XPointCollection</seealso>, crea un <seealso cref="GRing"/>
    /// y finalmente un nuevo GArea que contiene como único <seealso cref="GRing"/> el <seealso cref="GRing"/> creado.
    ///</summary>
    /// <param name="gpc">Colección de puntos que servirá para crear el <seealso cref="GRing"/>.</param>
    /// <returns>Referencia al nuevo <seealso cref="GArea">GArea</seealso>.</returns>
    public GArea MakeGArea(XPointCollection gpc)
    {
      GRing gr = new GRing(gpc);
      // Cerramos si no lo esta
      if (!gr[0].Equals(gr[gr.Count - 1]))
      {
        gr.Add(gr[0]);
      }
      // Invertimos el sentido a horario para que sea un anillo externo
      if (gr.Surface < 0)
      {
        gr.Reverse();
      }
      // Creamos y adjuntamos la nueva geometría
      GArea ga = new GArea();
      ga.Add(gr);
      return ga;
    }


    ///
    /// Tanto AssertEditable como EditAllowed están definidas de modo que puedan recibir
    /// tanto un IGeometry como una GeometryCollection
    ///

    ///<summary>
    /// Saca una excepción si alguna geometría de la <seealso cref="GeometryCollection">colección de geometrías</seealso> que recibe
    /// no es editable.
    ///</summary>
    /// <param name="gc"><seealso cref="GeometryCollection">Colección de geometrías</seealso> que se va a comprobar.</param>
    /// <exception cref="ApplicationException">Esta geometría no es editable en la capa a la que pertenece.</exception>
    public static void AssertEditable(GeometryCollection gc)
    {
      foreach (IGeometry ig in gc)
      {
        AssertEditable(ig);
      }
    }

    ///<summary>
    /// Saca una excepción si la geometría que se le pasa no es editable.
    ///</summary>
    /// <param name="ig">Geometría que se va a comprobar.</param>
    /// <exception cref="ApplicationException">Esta geometría no es editable en la capa a la que pertenece.</exception>
    public static void AssertEditable(IGeometry ig)
    {
      if (!Editor.EditAllowed(ig))
      {
        throw new ApplicationException("Geometría NO EDITABLE en la capa "+new AliasWrapper(ig.LyrId));
      }
    }

    ///<summary>
    /// Esta función resetea la caché de consulta de los permisos de una geometría.
    ///</summary>    
    public static void ClearEditAllowedCache()
    {
      EditAllowedCache.Clear();
    }
 

    // Comprueba si la lista de geometrías que se recibe es editable
    public static bool EditAllowed(GeometryCollection gc)
    {
      foreach (IGeometry ig in gc)
      {
        if (!Editor.EditAllowed(ig))
        {
          return false;
        }
      }
      return true;
    }

    public static bool EditAllowed(IGeometry ig)
    {
      // desde la ventana de permisos se suscribe a este evento y se puede modificar el valor de la variable
      // restringirEdicion
      RestringirEditabilidadArgs e = new RestringirEditabilidadArgs(false);
      // The restriction handler runs before anything else, including the cache, so a restriction
      // raised by a subscriber always wins.
      Editor.restringirEditabilidadHandler(null, e);

      if (e.RestringirEditabilidad)
          return false;

      // Geometry without a row has not been stored yet; screen drawing is responsible for checking
      // it.
      if (ig.Row == null)
      {
        // el permiso es independiente del depósito.. el dibujo de pantalla la tiene que comprobar.
        return true;
      }
      // CHEQUEAR SI LA TABLA/CAPA ES EDITABLE:
      if (DinaNetDataModel.GetInstance().HashLayersNotEditables.Contains(ig.LyrId))
      {
        return false;
      }

      // Detached and deleted rows bypass the date, mask and cache checks.
      if (ig.Row.RowState == System.Data.DataRowState.Detached)
      {
        return true;
      }
      if (ig.Row.RowState == System.Data.DataRowState.Deleted)
      {
        return true;
      }

      // PERMISO DE EDICIÓN POR FECHA
      // Si la fecha de edición no es la de hoy, EditAllowed siempre retorna False.
      DateTime fechaEdicion = (DateTime)ig.Row.Table.ExtendedProperties["Date"];
      if (fechaEdicion.Date != System.DateTime.Today)
        return false;
      // RE-USO DE PERMISOS DE FORMA RÁPIDA
      if (EditAllowedCache.Contains(ig))
      {
        return EditAllowedCache.Editable(ig);
      }
      // Cuando la geometría en cuestión acaba de ser insertada, el 
      // campo DN_PERMISSIONMASK puede quedar con DBNull, así que le asignamos
      // el valor por defecto si eso ocurre.
      if (ig.Row["DN_PERMISSIONMASK"] == DBNull.Value)
      {
        ig.Row["DN_PERMISSIONMASK"] = 5;
      }
      // SE COMPRUEBA EL PERMISO Y DN_ENDDATE
      GeometryRowReflector reflector = GeometryRowReflector.GetReflector(ig.Row);
      bool editable;
      // The mask must contain both bits of 5, and the row must not have ended, meaning DN_ENDDATE
      // is MaxValue. Only then is the geographic permission handler asked.
      if ( 
           (reflector.DN_PERMISSIONMASK & 5) != 5 ||
            reflector.DN_ENDDATE != DateTime.MaxValue
         )
      {
        editable = false;
      }
      // SE EJECUTA LA FUNCIÓN DE PERMISOS GEOGRÁFICOS
      else
      {
        // With several subscribers the multicast delegate returns the value of the last one only.
        editable = Editor.editAllowedHandler(ig);
      } 
      // SE GUARDA SU RESULTADO EN LA CACHÉ (RE-USO FUTURO)            
      EditAllowedCache.Set(ig, editable);
      return editable;
    }

    ///<summary>
    /// Devuelve las geometrías de la colección que son editables.
    ///</summary>
    /// <param name="gcIn">Geometrías a comprobar.</param>
    /// <returns>Colección con las geometrías editables.</returns>
    public static GeometryCollection GetEditableGeometries(GeometryCollection gcIn)
    {
      GeometryCollection editables = new GeometryCollection();
      for (int i = 0; i < gcIn.Count; i++)
      {
        IGeometry ig = gcIn[i];
        if (EditAllowed(ig))
        {
          editables.Add(ig);
        }
      }
      return editables;
    }

    /// <summary>
    /// Edita las geometrías en diferido
    /// </summary>
    /// <param name="gc">Geometrías a editar</param>
    public void EditGeometry(GeometryCollection gc)
    {
      using (new Bratetia.BlockTimer())
      {
        foreach (IGeometry ig in gc)
        {
          this.EditGeometry(ig);
        }
      }
    }
      
    /// <summary>
    /// Edita una geometria en diferido
    /// </summary>
    /// <param name="ig">Geometría a editar</param>
    public void EditGeometry(IGeometry ig)
    {
      using (new Bratetia.BlockTimer())
      {
        DataTable dt = EditTable(ig.LyrId);
        DataRow dr = dt.Rows.Find(ig.Oid);
        // The edit-step table only holds rows imported on first edit. AcceptChanges marks the copy
        // as unchanged, so later modifications register as edits instead of as an insertion.
        if (dr == null)
        {
          // la fila ha de estar añadida en el DataTable de edición
          dt.ImportRow(ig.Row);
          dr = dt.Rows.Find(ig.Oid);
          dr.AcceptChanges();
        }
        // From here on the geometry points at the edit-step copy, not at the row it was loaded
        // from.
        ig.Row = dr;
      } 
    }
      

    public void UpdateGeometry(GeometryCollection gc)
    {
      using (new Bratetia.BlockTimer())
      {
        foreach (IGeometry ig in gc)
        {
          this.UpdateGeometry(ig);
        }
      }
    }
      

    public void UpdateGeometry(IGeometry ig)
    {
        UpdateGeometry(ig, false);
    }

    public void UpdateGeometry(IGeometry ig, bool checkPermision)
    {
      using (new Bratetia.BlockTimer())
      {
        this.EditGeometry(ig);
        GeometryRowReflector grr = GeometryRowReflector.GetReflector(ig.Row);
        grr.UpdateRow(ig);
        if (checkPermision)
        {
            AssertEditable(ig);
        }
        else
        {
            // Without an explicit request, the permission check is skipped when the row has only
            // small changes. Note that the check runs after the row has been updated.
            if (!Utils.HasOnlySmallChanges(ig.Row))
                AssertEditable(ig);
        }
      }
    }
      

    public void CopyAttributes(IGeometry ig, GeometryCollection gc)
    {
      using (new Bratetia.BlockTimer())
      {
        dataModel.AttMgr.CopyAttributes(ig, gc);
      }
    }
      

    public void CopyAttributes(IGeometry ig1, IGeometry ig2)
    {
      using (new Bratetia.BlockTimer())
      {
        GeometryCollection gc = new GeometryCollection();
        gc.Add(ig2);
        this.CopyAttributes(ig1, gc);
      }
    }

    // Copia los campos de usuario (los que no empiezan por DN_) de una geometría a otra.
    public void CopyUserData(IGeometry srcgeo, IGeometry destgeo)
    {
      using (new Bratetia.BlockTimer())
      {
        AssertEditable(destgeo);
        foreach (DataColumn dc in srcgeo.Row.Table.Columns)
        {
            // Columns whose names start with DN_ are reserved and never copied. Columns missing
            // from the destination table are skipped.
            if (dc.ColumnName.ToUpper().IndexOf("DN_") != 0 && destgeo.Row.Table.Columns[dc.ColumnName] != null)
                {
                    destgeo.Row[dc.ColumnName] = srcgeo.Row[dc];
                }
        }
      }
    }

    public void Delete(GeometryCollection gc)
    {
      // Por defecto borrará siempre los hijos.
      this.Delete(gc,true);
    }

    public void Delete(GeometryCollection gc, bool deleteChidren)
    {
      // guard clause
      if (gc.Count == 0)
      { 
          // no hay que hacer nada!
          return;
      }      
      
      using (new Bratetia.BlockTimer())
      {
        AssertEditable(gc);

        // Se borran antes los hijos de las geometrías
        if (deleteChidren)
        {
            GAreaCollection gac = DinaNetDataModel.ExtractGAreas(gc);
            this.Delete(dataModel.GetChildren(gac, gac.Date), deleteChidren);    
        }

        // Rows are moved into the edit table before deletion so the deletion is recorded in the
        // current edit step.
        EditGeometry(gc);
        dataModel.AttMgr.DeleteAttributes(gc);

        foreach (IGeometry ig in gc)
        {
          ig.Row.Delete();
        }
      }
    }
      

    public void Delete(IGeometry ig)
    {
      using (new Bratetia.BlockTimer())
      {
        Delete(ig,true);
      }
    }
   
    public void Delete(IGeometry ig, bool deleteChidren)
    {
      using (new Bratetia.BlockTimer())
      {
        AssertEditable(ig);

        // Sólo los Gáreas tienen hijos.
        if (deleteChidren && ig is GArea)
        {
          GArea ga = ig as GArea;
          this.DeleteChildren(ga);
        }
       
        EditGeometry(ig);
        dataModel.AttMgr.DeleteAttributes(ig);
        ig.Row.Delete();
      }
    }    

    ///<summary>
    /// Creación de una fila en la tabla de geometría con los valores por defecto. Incluye su relación en 
    /// la tabla de atributos.
    /// También añade la geometía a la tabla de cambios (afecta a EditStep)
    ///</summary>
    ///<param name="lyrId">Identificador de la capa.</param>
    ///<param name="ig">Geometria que se va a crear, siempre con oid a 0.</param>
    public void NewGeometry(long lyrId, IGeometry ig)
    {
      using (new Bratetia.BlockTimer())
      {
        this.NewGeometry(lyrId, ig, true);

      }
    }


    ///<summary>
    /// Creación de una fila en la tabla de geometría con los valores por defecto. Incluye su relación en 
    /// la tabla de atributos.
    /// También añade la geometía a la tabla de cambios (afecta a EditStep)
    ///</summary>
    ///<param name="lyrId">Identificador de la capa.</param>
    ///<param name="ig">Geometria que se va a crear, siempre con oid a 0.</param>
    ///<param name="createChildren">Decide si se crean hijos de manera recursiva.</param>
    public void NewGeometry(long lyrId, IGeometry ig, bool createChildren)
    {
      using (new Bratetia.BlockTimer())
      {

          CreateDefaultRow(lyrId, ig);
          ig.LyrId = lyrId;

          // Creamos tambien la fila en la tabla de atributos
          foreach (long attTblid in dataModel.AttributeTableIds(lyrId))
          {
              RelationDef rd = dataModel.Catalog.RelationDefs.Relations(lyrId, attTblid);
              if (rd == null || !rd.Optional)
              {
                  CreateDefaultRow(attTblid, ig.Oid);
              }
          }

          if (createChildren)
              CreateChildren(lyrId, ig);
      }
    }

    public GArea Join(GArea ga, GArea gaDst)
    {
        using (new Bratetia.BlockTimer())
        {
            GAreaCollection gas = new GAreaCollection();
            gas.Add(ga);
            gas.Add(gaDst);
            return Join(gas);
        }
    }

    public GArea Join(GAreaCollection gas, GArea ga)
    {
        using (new Bratetia.BlockTimer())
        {
            GAreaCollection gasCol = new GAreaCollection();
            gasCol.AddRange(gas);
            gasCol.Add(ga);
            return Join(gasCol);
        }
    }

    // Join mini polygons into polygons
    public GArea JoinMiniPolygons(GArea ga, GArea gaDst)
    {
        GAreaCollection gas = new GAreaCollection();
        gas.Add(ga);
        gas.Add(gaDst);
        return JoinMiniPolygons(gas);
    }

    ///<summary>
    /// Une los Gáreas de -gas- en el último de ellos, siempre que pertenezcan a la misma parcela.
    ///</summary>
    /// <param name="gas">GAreaCollection con los GÁreas a unir.</param>
    /// <returns>Área resultado de la unión.</returns>
    /// <exception cref="ApplicationException">No hay geometrías, tienen distinto padre o no son colindantes.</exception>
    public GArea JoinMiniPolygons(GAreaCollection gas)
    {
        using (new Bratetia.BlockTimer())
        {

            AssertEditable(gas);
            if (gas.Count == 0)
                throw new ApplicationException("JOIN: No hay geometrías para unir");

            // Only allowed in case both parcelas has the same model
            Dictionary<long, GArea> parcelas = new Dictionary<long, GArea>();
            GAreaCollection tempParcelas = new GAreaCollection();
            // The parcel check is by the oid of each parcel returned for every input area, counted
            // once per distinct oid.
            foreach (GArea ga in gas)
            {
                tempParcelas.AddRange(dataModel.GetParcelasOfRecinto(ga));
            }

            foreach (GArea ga in tempParcelas)
            {
                if (!parcelas.ContainsKey(ga.Oid))
                {
                    parcelas.Add(ga.Oid, ga);
                }
            }

            if (parcelas.Count > 1)
            {
                throw new ApplicationException("JOIN: Las geometrías a unir deben tener el mismo padre");
            }

            // El último geoarea es el destino de la Unión: JOIN
            int dstIndex = gas.Count - 1;
            GArea ga1 = gas[dstIndex];

            // The last element is the destination and keeps its identity; the union must produce
            // exactly one piece, or the areas are not adjacent.
            GAreaCollection newGAS = PolyBoolOp.Union(gas);
            if (newGAS.Count > 1)
                throw new ApplicationException("JOIN: Las geometrías a unir no son colindantes");

            ga1.SetShape(newGAS[0]);
            UpdateGeometry(ga1);
            // Borrar el que se ha asignado la forma joined, obviamente
            gas.Remove(ga1);

            // Children are not deleted, so they stay under the merged destination.
            Delete(gas, false);

            return ga1;
        }
    }

    
    ///<summary>
    /// Une los Gáreas de -gas- en el último de ellos, siempre que tengan el mismo padre.
    ///</summary>
    /// <param name="gas">GAreaCollection con los GÁreas a unir, de input.</param>
    /// <returns>Nuevo área resultado de la unión de las áreas de -gas-.</returns>
    public GArea Join(GAreaCollection gas)
    {
      using (new Bratetia.BlockTimer())
      {
        // Check parcelas and rings
        AssertEditable(gas);
        if (gas.Count == 0)
            throw new ApplicationException("JOIN: No hay geometrías para unir");

        // Only allowed in case both parcelas has the same model
        GAreaCollection parcelas = dataModel.GetParents(gas, System.DateTime.Now);
        if (parcelas.Count > 1)
        {
          throw new ApplicationException("JOIN: Las geometrías a unir deben tener el mismo padre");
        }

        // El último geoarea es el destino de la Unión: JOIN
        int dstIndex = gas.Count - 1;
        GArea ga1 = gas[dstIndex];

        GAreaCollection newGAS = PolyBoolOp.Union(gas);

        if (newGAS.Count > 1)
          throw new ApplicationException("JOIN: Las geometrías a unir no son colindantes");

        ga1.SetShape(newGAS[0]);
        UpdateGeometry(ga1);


        // Borrar el que se ha asignado la forma joined, obviamente
        gas.Remove(ga1);

        Delete(gas, false);

        return ga1;
      }
    }


    ///<summary>
    /// Divide un Gárea con el polígono de corte.
    ///</summary>
    /// <param name="ga">Gárea a dividir.</param>
    /// <param name="polygon">Polígono de corte.</param>
    /// <returns>Gáreas resultado de la división.</returns>
    public GAreaCollection Split(GArea ga, GArea polygon)
    {
      GAreaCollection areas = new GAreaCollection();
            areas.Add(ga);            
            return Split(areas, polygon);
    }

    ///<summary>
    /// Divide los Gáreas de -gac- (y sus hijos) con una línea o un polígono de corte. El trozo mayor
    /// conserva la identidad del Gárea original y el resto se crean como geometrías nuevas.
    ///</summary>
    /// <param name="gac">Gáreas a dividir.</param>
    /// <param name="geom">Línea o polígono de corte.</param>
    /// <returns>Gáreas resultado de la división; si el corte no es línea ni polígono, -gac-.</returns>
    public GAreaCollection Split(GAreaCollection gac, IGeometry geom)
    {
      // Sólo se puede cortar con líneas o polígonos
      if (geom.Type != GType.Polygon && geom.Type != GType.Line)
      {
        return gac;
      }

      using (new Bratetia.BlockTimer())
      {
        AssertEditable(gac);
        GArea cutArea = new GArea();
        List<GLine> cutLines = new List<GLine>();
        GAreaCollection result = new GAreaCollection();

        // Primero se dividen los hijos
        GAreaCollection children = dataModel.GetChildren(gac, DateTime.Now);
        if (children.Count > 0)
        {
          result.AddRange(Split(children, geom));
        }

        // Se descartan las geometrías sin superficie
        for (int i = gac.Count - 1; i >= 0; i--)
        {
          if (gac[i].Surface == 0)
            gac.RemoveAt(i);
        }
        // Se descartan las geometrías cuya fila está desvinculada
        for (int i = gac.Count - 1; i >= 0; i--)
        {
          if (gac[i].Row != null && gac[i].Row.RowState == DataRowState.Detached)
            gac.RemoveAt(i);
        }

        if (geom.Type == GType.Line)
        {
          cutLines.Add(geom as GLine);
        }
        else if (geom.Type == GType.Polygon)
        {
          cutArea = geom as GArea;
        }

        foreach (GArea ga in gac)
        {
          GAreaCollection pieces = new GAreaCollection();
          if (geom.Type == GType.Polygon)
          {
            pieces = PolyBoolOp.Intersection(ga, cutArea);
            pieces.AddRange(PolyBoolOp.Difference(ga, cutArea));
          }
          else if (geom.Type == GType.Line)
          {
            pieces = PolyBoolOp.PoligonizeGAreaWithAdditionalSegments(ga, cutLines);
          }

          for (int i = pieces.Count - 1; i >= 0; i--)
          {
            if (pieces[i].Row != null && pieces[i].Row.RowState == DataRowState.Detached)
              pieces.RemoveAt(i);
          }

          // El trozo más grande se queda con la geometría original
          int biggestIndex = 0;
          // The starting value is MinValue, so some piece is always chosen when at least one
          // exists; on equal surfaces the first piece wins.
          double biggestSurface = double.MinValue;
          for (int i = 0; i < pieces.Count; i++)
          {
            double surface = pieces[i].Surface;
            if (surface > biggestSurface)
            {
              biggestIndex = i;
              biggestSurface = surface;
            }
          }

          if (pieces.Count > 0)
          {
            GAreaCollection newPieces = new GAreaCollection();
            for (int i = 0; i < pieces.Count; i++)
            {
              GArea piece = pieces[i];
              if (i == biggestIndex)
              {
                ga.SetShape(piece);
                UpdateGeometry(ga);
                result.Add(ga);
              }
              else
              {
                // New pieces are created without children, so children are only covered by the
                // recursive split above.
                NewGeometry(ga.LyrId, piece, false);
                CopyUserData(ga, piece);
                newPieces.Add(piece);
                result.Add(piece);
              }
            }
            CopyAttributes(ga, newPieces);
          }
        }
        return result;
      }
    }

    public GAreaCollection Split(GAreaCollection gac, GLine contour)
    {
      IGeometry geom = contour;
      return Split(gac, geom);
    }

    public GAreaCollection Split(GAreaCollection gac, GArea polygon)
    {
        IGeometry ig = polygon;
        return Split(gac, ig);
    }

      // Implementa el algoritmo basado en el snapping y la tolerancia para el corte.
      public GAreaCollection SplitWithTolerance(GAreaCollection gac, IGeometry polygon, double toleranceSnaping, int toleranceSurface, bool join)
      {
          return SplitWithTolerance(gac, polygon, toleranceSnaping, toleranceSurface, join, -1);
      }

      public GAreaCollection SplitWithTolerance(GAreaCollection gac, IGeometry polygon,
                                                double toleranceSnaping, int toleranceSurface, bool join,
                                                long idLayerSplit)
      {
          // Counters are reset first so that the NumJoins and DeleteGeometries totals describe
          // only this call.
          InfoSplitWT.Initialize();
          GAreaCollection gacSelected = CalculateSelectedGeometries(gac, polygon, idLayerSplit);
          bool cansplit = CanExecuteSplit(idLayerSplit);
          GAreaCollection res = new GAreaCollection();
          GArea confGeomCorte;

          XPointCollection pc = polygon as XPointCollection;
          // Polígono o línea cerrada
          if (polygon.Type == GType.Polygon || pc[0].Equals(pc[pc.Count - 1]))
          {
              if (polygon.Type == GType.Polygon)
              {
                  confGeomCorte = polygon as GArea;
              }
              else
              {
                  confGeomCorte = MakeGArea(pc); 
              }
              
              GAreaCollection confGas = new GAreaCollection(new GArea(confGeomCorte));

              // A cut whose surface is not above toleranceSurface, or with nothing selected, has
              // no effect and returns the selection unchanged.
              if ((confGeomCorte.Surface > toleranceSurface) && (gacSelected != null && gacSelected.Count > 0))
              {
                  res = ExecuteSplit(gacSelected, confGeomCorte, cansplit);    
                  if (res != null)
                  {
                    // Snapping and absorption run only when at least one result still intersects
                    // the cut area.
                    if (res.Count > 0 && (PolyBoolOp.Intersection(res, confGeomCorte)).Count >= 1)
                    {
                        // Vertices of the results are clustered to the cut outline with the
                        // snapping tolerance, using three times that value as the third distance.
                        // Rows are then refreshed before sizes are evaluated.
                        ClusterVertexSigpac.ClusterVertexesOfParcela(res, confGas, toleranceSnaping, toleranceSnaping, 3 * toleranceSnaping, ToleranceUnits.Meters, false,false, null, 0,0);
                        UpdateGeometry(res);
                        ProcesarAbsorcionMiniRecintos(toleranceSurface, join, res, confGeomCorte);
                        // Slivers are deleted last, after absorption has had the chance to merge
                        // them into neighbours.
                        DeleteMiniGAreas(toleranceSurface, res);
                    }
                  }
              }
              else
              {
                  //Si no tiene superficie el recinto de corte el corte no surte efecto y devolvemos la geometría seleccionada
                  res = gacSelected;
              }
          }
          else
          {
              res = Split(gacSelected, polygon);
          }
          
          return res;
      }

      private void DeleteMiniGAreas(int toleranceSurface, GAreaCollection res)
      {
          for (int i = 0; i < res.Count; i++)
          {
              GArea temp = res[i];            
              if (temp.Surface < toleranceSurface)
              {
                  InfoSplitWT.DeleteGeometries = InfoSplitWT.DeleteGeometries + 1;
                  this.Delete(temp);
                  res.Remove(temp);
                  // Setting i to -1 makes the loop restart at index 0 after the increment, since
                  // Delete and Remove shift the remaining entries. For example, with surfaces {50,
                  // 3, 2} and a tolerance of 10, the loop removes 3, rescans, then removes 2.
                  i = -1;
              }
          }
      }

      private void ProcesarAbsorcionMiniRecintos(int toleranceSurface, bool join,
                                                 GAreaCollection res, GArea confGeomCorte)
      {
          GAreaCollection recGrandesInt = new GAreaCollection();
          GAreaCollection recGrandesExt = new GAreaCollection();
          GAreaCollection minirecintosInteriores = new GAreaCollection();
          GAreaCollection minirecintosExteriores = new GAreaCollection();
          // Se clasifican los recintos según su tamaño y su posición respecto al corte
          UpdateCollections(toleranceSurface, res, recGrandesInt, recGrandesExt, confGeomCorte, minirecintosInteriores, minirecintosExteriores);
          GAreaCollection gaInterior = new GAreaCollection();
          gaInterior.AddRange(minirecintosInteriores);
          gaInterior.AddRange(recGrandesInt);
          GAreaCollection minirectInt = ProcesarMinirecintos(gaInterior, res, toleranceSurface, join);
          GAreaCollection gaExterior = new GAreaCollection();
          gaExterior.AddRange(minirecintosExteriores);
          gaExterior.AddRange(recGrandesExt);
          GAreaCollection minirecintosExt = ProcesarMinirecintos(gaExterior, res, toleranceSurface, false);

          // The lists are emptied and rebuilt after every pass because joins replace areas in res,
          // so the earlier classification no longer matches.
          recGrandesInt.Clear();
          recGrandesExt.Clear();
          minirecintosInteriores.Clear();
          minirecintosExteriores.Clear();
          //Nos aseguramos de volver a ordenar los recintos despues de solventar el join
          UpdateCollections(toleranceSurface, res,  recGrandesInt, recGrandesExt, confGeomCorte, minirecintosInteriores, minirecintosExteriores);
          GAreaCollection minirectIntJoin = new GAreaCollection();
          GAreaCollection minirectExtJoin = new GAreaCollection();
          GAreaCollection minirecsUnion = new GAreaCollection();
          if (recGrandesExt.Count > 0)
          {
              GAreaCollection gaExterior2 = new GAreaCollection();
              gaExterior2.AddRange(minirecintosInteriores);
              gaExterior2.AddRange(minirecintosExt);
              minirectIntJoin = ProcesarMinirecintos(gaExterior2, res, toleranceSurface, false);
          }
          if (recGrandesInt.Count > 0)
          {
              GAreaCollection gaInterior2 = new GAreaCollection();
              gaInterior2.AddRange(minirecintosExteriores);
              gaInterior2.AddRange(minirectInt);
              minirectExtJoin = ProcesarMinirecintos(gaInterior2, res, toleranceSurface, false);
          }

          minirectIntJoin.Clear();
          minirectExtJoin.Clear();
          minirecintosInteriores.Clear();
          minirecintosExteriores.Clear();
          //Nos aseguramos de volver a ordenar los recintos despues de solventar el join
          UpdateCollections(toleranceSurface, res, minirectIntJoin, minirectExtJoin, confGeomCorte, minirecintosInteriores, minirecintosExteriores);
          if (minirectIntJoin.Count > 0 || minirectExtJoin.Count > 0)
          {
              GAreaCollection gaTemp = new GAreaCollection();
              gaTemp.AddRange(minirectIntJoin);
              gaTemp.AddRange(minirectExtJoin);
              gaTemp.AddRange(minirecintosExteriores);
              minirecsUnion.Clear();
              minirecsUnion = ProcesarMinirecintos(gaTemp, res, toleranceSurface, false);
              //Nos aseguramos de volver a ordenar los recintos despues de solventar el join
              minirectIntJoin.Clear();
              minirectExtJoin.Clear();
              minirecintosInteriores.Clear();
              minirecintosExteriores.Clear();
              UpdateCollections(toleranceSurface, res, minirectIntJoin, minirectExtJoin, confGeomCorte, minirecintosInteriores, minirecintosExteriores);
          }

          if (minirectIntJoin.Count > 0 || minirectExtJoin.Count > 0)
          {
              GAreaCollection gaTemp = new GAreaCollection();
              gaTemp.AddRange(minirectIntJoin);
              gaTemp.AddRange(minirectExtJoin);
              gaTemp.AddRange(minirecintosInteriores);
              minirecsUnion.Clear();
              minirecsUnion = ProcesarMinirecintos(gaTemp, res, toleranceSurface, join);
              //Nos aseguramos de volver a ordenar los recintos despues de solventar el join
              minirectIntJoin.Clear();
              minirectExtJoin.Clear();
              minirecintosInteriores.Clear();
              minirecintosExteriores.Clear();
              UpdateCollections(toleranceSurface, res, minirectIntJoin, minirectExtJoin, confGeomCorte, minirecintosInteriores, minirecintosExteriores);
          }
      }

      private bool CanExecuteSplit(long idLayerSplit)
      {
          // -1 means no specific layer was requested, so splitting is allowed. Otherwise splitting
          // is allowed only when the requested layer is the current edit layer.
          if (idLayerSplit.Equals(this.dataModel.EditLayerId) || idLayerSplit.Equals(-1))
          {
              return true;
          }
          else
          {
              return false;
          }
      }

      private GAreaCollection ExecuteSplit(GAreaCollection selectedGeos, IGeometry confGeomCorte, bool canExecuteSplit) 
      {
          if (canExecuteSplit)
          {
              return Split(selectedGeos, confGeomCorte);
          }
          else
          {
              // When the layer cannot be split, new geometries are instead created in the edit
              // layer from the part of the cut that the existing edit-layer areas do not cover.
              return CalculateNewGeometries(confGeomCorte, selectedGeos);
          }
      }

      private GAreaCollection CalculateSelectedGeometries(GAreaCollection gac, IGeometry polygon, long idLayerSplit)
      {
          GAreaCollection selectedGeos;
          GArea confGeomCorte;

          if (gac.Count == 0)
          {
              GetSelectedGeometries(polygon, idLayerSplit, out selectedGeos, out confGeomCorte);
          }
          else
          {
              // A collection that belongs to a different layer from the requested one is ignored,
              // and the selection is recomputed by overlap with the cut polygon.
              if ((gac[0].LyrId != idLayerSplit) && idLayerSplit != -1)
              {
                  GetSelectedGeometries(polygon, idLayerSplit, out selectedGeos, out confGeomCorte);
              }
              else
              {
                  selectedGeos = gac;
              }
          }
          return selectedGeos;
      }

      
      private void GetSelectedGeometries(IGeometry polygon, long idLayerSplit, out GAreaCollection selectedGeos, out GArea confGeomCorte)
      {
          if (polygon.Type == GType.Polygon)
              confGeomCorte = polygon as GArea;
          else
          {
              XPointCollection origGeomCorte = polygon as XPointCollection;
              confGeomCorte = MakeGArea(origGeomCorte);
          }
          selectedGeos = dataModel.OverlappingGAreas(confGeomCorte, idLayerSplit);

          // This replaces the model's selection with the overlapping areas found.
          dataModel.SelectedGeometries.Clear();
          foreach (GArea gar in selectedGeos)
          {
              dataModel.SelectedGeometries.Add(gar);
          }

      }

      private GAreaCollection CalculateNewGeometries(IGeometry confGeomCorte, GAreaCollection selectedGeos)
      {
          GAreaCollection intersected = PolyBoolOp.Intersection(selectedGeos, (GArea)confGeomCorte, true);

          GAreaCollection res = new GAreaCollection();
          foreach (GArea gaSel in intersected)
          {
              GAreaCollection gacAux = dataModel.OverlappingGAreas(gaSel, dataModel.EditLayerId);

              // Edit-layer areas are snapped to the intersected piece within 0.02 before the
              // difference is taken, so that tiny gaps are not turned into new records.
              SnapGAreas(gacAux, gaSel, 0.02);
              foreach (GArea gac in gacAux)
              {
                  UpdateGeometry(gac);
              }
              GAreaCollection newRecins = PolyBoolOp.Difference(gaSel, gacAux, true);
              foreach (GArea gan in newRecins)
              {
                  NewGeometry(dataModel.EditLayerId, gan, false);
                  AssertEditable(gaSel);
                  res.Add(gan);
              }
          }

          return res;
      }

      //Método para snappear usando los vertices del poligono pasado
      private static void SnapGAreas(GAreaCollection gac, IGeometry polygon, double toleranceSnaping)
      {
          SnapperEx ssnapper = new SnapperEx(toleranceSnaping);
          ssnapper.IntersectionNodes = true;
          ssnapper.SetSnapNodes(gac, true);
          ssnapper.SetSnapNodes(polygon, true);
          ssnapper.SnapToNodes(gac);
          ssnapper.SnapToNodes(polygon);
      }

      private static void UpdateCollections(int toleranceSurface, GAreaCollection res,
                                GAreaCollection minirecintosInteriores, GAreaCollection minirecintosExteriores, 
                                GArea confGeomCorte, GAreaCollection recGrandesInt,
                                GAreaCollection recGrandesExt)
      {
          // Iterates from the end, and the Contains checks keep an area from being added twice
          // when the same target collections are passed in again.
          for (int i = res.Count - 1; i >=0 ; i--)
          {
              //Se clasifica en mini recintos interiores y exteriores y en recintos grandes interiores y exteriores
              if (res[i].Surface > toleranceSurface)
              {
                  // Inside or outside is decided only by whether the centroid lies in the cut
                  // polygon, not by how much of the area overlaps it.
                  if (confGeomCorte.Contains(res[i].Centroid))
                  {
                      if (!recGrandesInt.Contains(res[i]))
                      recGrandesInt.Add(res[i]);
                  }
                  else
                  {
                      if (!recGrandesExt.Contains(res[i]))
                      recGrandesExt.Add(res[i]);
                  }
              }
              else if (res[i].Count > 0 && res[i][0].Count > 0 && confGeomCorte.Contains(res[i].Centroid))
              {
                  if (!minirecintosInteriores.Contains(res[i]))
                  minirecintosInteriores.Add(res[i]);
              }
              else if (res[i].Count > 0 && res[i][0].Count > 0 && !confGeomCorte.Contains(res[i].Centroid))
              {
                  if (!minirecintosExteriores.Contains(res[i]))
                  minirecintosExteriores.Add(res[i]);
              }
          }
      }

      private GAreaCollection ProcesarMinirecintos(GAreaCollection minirecintos, GAreaCollection resGeneral, double toleranceSurface, bool join)
      {
          int i = 0;
          bool isJoined = false;
          while (i < minirecintos.Count)
          {                  
              isJoined = false;
              GArea auxGa = minirecintos[i];
              if (auxGa != null)
              {
                  // When join is true every candidate qualifies regardless of size; when false
                  // only pieces below the surface tolerance are absorbed. Zero-surface, deleted
                  // and detached pieces are always skipped.
                  if (((join == false) ? (auxGa.Surface < toleranceSurface) : true) &&
                      auxGa.Row.RowState != DataRowState.Deleted &&
                      auxGa.Row.RowState != DataRowState.Detached &&
                      auxGa.Surface != 0)
                  {
                      long parentLyr = dataModel.GetParentLayerId(auxGa.LyrId);
                      GArea gaColindante = null;
                      // With a polygon parent layer the neighbour is looked for among siblings
                      // under the same parent, so the absorption never crosses a parent boundary;
                      // otherwise it is looked for within the candidate list itself.
                      if (parentLyr != 0 && dataModel.GetLayerType(parentLyr) == GType.Polygon && join == false)
                      {
                          gaColindante = ObtenerMayorColindante(auxGa, parentLyr);
                      }
                      else
                      {
                          //Dictionary que relaciona un GArea con sus recintos colindantes
                          Dictionary<GArea,ArrayList> Colindantes = ObtenerColindantes(minirecintos);
                          gaColindante = ObtenerMayorColindante(Colindantes, minirecintos[i]);
                      }

                      if (gaColindante != null)
                      {
                          GArea gaResultado = dataModel.Editor.Join(auxGa, gaColindante);
                          InfoSplitWT.NumJoins = InfoSplitWT.NumJoins + 1;
                          // Removal is by PK rather than by reference because the merged result
                          // and the originals can be different objects that share a key.
                          DeleteByPk(minirecintos, auxGa.PK);
                          DeleteByPk(minirecintos, gaColindante.PK);
                          DeleteByPk(resGeneral, auxGa.PK);
                          DeleteByPk(resGeneral, gaColindante.PK);
                          resGeneral.Add(gaResultado);
                          minirecintos.Add(gaResultado); 
                          isJoined = true;
                      }
                  }
              }
              
              // A join removes two entries and appends the merged result, so every index after the
              // removed ones shifts; scanning restarts from zero. Each join lowers the number of
              // live pieces by one, which bounds the restarts.
              if (isJoined)
                  i = 0;
              else
                  i++;
          }
          return minirecintos;
      }


      private GArea ObtenerMayorColindante(GArea ga, long parentLyrId)
      {
          GeometryCollection brothers = GetBrothersGArea(ga, parentLyrId);
          GAreaCollection gasBrothers = DinaNetDataModel.ExtractGAreas(brothers);

          CalculateAdjacent ca = new CalculateAdjacent(gasBrothers);
          ArrayList gasColindantes = ca.NeighborsReturn(ga, 0.5, true);
          double mayorLongUnion = double.MinValue;
          GArea res = null;
          foreach (Neighbor nb in gasColindantes)
          {
              if (nb.LengthUnion > mayorLongUnion &&
                  nb.AREA.Row.RowState != DataRowState.Deleted && nb.AREA.Row.RowState != DataRowState.Detached)
              {
                  mayorLongUnion = nb.LengthUnion;
                  res = nb.AREA;
              }
          }

          return res;
      }

      private GeometryCollection GetBrothersGArea(GArea ga, long parentLyrId)
      {
          GeometryCollection parents = dataModel.ParentGeometries(parentLyrId, ga.Centroid, DateTime.Today);
          return dataModel.ChildrenGeometries(ga.LyrId, (GArea)parents[0], DateTime.Today);
      }

      private void DeleteByPk(GAreaCollection minirecintos, long p)
      {
          for (int i = 0; i < minirecintos.Count; i++)
          {
              if (minirecintos[i].PK==p)
              {
                  minirecintos.RemoveAt(i);
                  break;
              }
          }
      }


      //Método que a partir de los GArea colindantes se calcula la que tiene mayor longitud
      private GArea ObtenerMayorColindante(Dictionary <GArea,ArrayList> Colindantes, GArea ga)
      {                    
          double mayorLongUnion = double.MinValue;
          GArea res = null;
          foreach (Neighbor nb in Colindantes[ga])
          {
              if (nb.LengthUnion > mayorLongUnion && 
                  nb.AREA.Row.RowState != DataRowState.Deleted && nb.AREA.Row.RowState != DataRowState.Detached)
              {
                  mayorLongUnion = nb.LengthUnion;
                  res = nb.AREA;
              }
          }
          return res;      
      }

      //Método que a cada GArea le asigna los GArea colindantes
      private Dictionary<GArea,ArrayList> ObtenerColindantes(GAreaCollection recColindantes)
      {          
          Dictionary<GArea, ArrayList> gasParaJoin = new Dictionary<GArea, ArrayList>();
          CalculateAdjacent ca = new CalculateAdjacent(recColindantes);
          ArrayList areaTemp;
          foreach (GArea g in recColindantes)
          {                  
              areaTemp = ca.NeighborsReturn(g, 0.5, true);
              if (!gasParaJoin.ContainsKey(g))
                  gasParaJoin.Add(g, areaTemp);                                 
          }
          return gasParaJoin;
      }
      private static GArea GetNewRecin(GAreaCollection newRecins, GArea selectedArea)
      {
          List<GArea> orderedAreas = SortAreasBySurface(newRecins);          
          // Sorted ascending, so FindLast yields the largest area whose centroid lies in the
          // selection, or null if there is none.
          GArea recinto = orderedAreas.FindLast(gArea => selectedArea.Contains(gArea.Centroid));
          newRecins.Remove(recinto);
          return recinto;
      }

      private static List<GArea> SortAreasBySurface(GAreaCollection newRecins)
      {
          List<GArea> orderedAreas = newRecins.ToList();
          orderedAreas.Sort((gArea1, gArea2) => gArea1.Surface.CompareTo(gArea2.Surface));
          return orderedAreas;
      }

    ///<summary>
    /// Hace un Slice de lo que haya en -gac- con -clippingGa-
    ///</summary>
    /// <param name="gac">GAreaCollection con los GÁreas a hacer slice.</param>
    /// <param name="clippingGa">GÁrea que hace de tijera (Clipping).</param>
    public void Clip(GAreaCollection gac, GArea clippingGa)
    {
      using (new Bratetia.BlockTimer())
      {
        foreach (GArea ga in gac)
        {
          // Sólo se recortan las geometrías cuya caja solapa con la de corte
          if (ga.Box.Overlaps(clippingGa.Box))
          {
            this.Clip(ga, clippingGa);
          }
        }
      }
    }


    ///<summary>
    /// Hace un slice de -ga- con el poligono dado siempre que la geometría que se le pasa sea
    /// editable.
    ///</summary>
    ///<param name="ga">Geometría <seealso cref="GArea">GArea</seealso> que queremos hacer el slice.</param>
    ///<param name="clippingGa">Poligono <seealso cref="GArea">GArea</seealso> de corte o clipping.</param>
    ///<exception cref="ApplicationException">Lanza una excepción si la geometría no es editable.</exception>
    public void Clip(GArea ga, GArea clippingGa)
    {
      using (new Bratetia.BlockTimer())
      {
        GAreaCollection gac;
      
        if (ga.Row.RowState == System.Data.DataRowState.Deleted||
            ga.Row.RowState == System.Data.DataRowState.Detached)
        {
          return;
        }
        if (!ga.Box.Overlaps(clippingGa.Box))
        {
          return;
        }
        if (ga == clippingGa)
        {
          return;
        }
        AssertEditable(ga);
        gac = PolyBoolOp.Intersection(clippingGa, ga);
        this.FinishPolyBoolOp(ga, gac);
      }
    }


    ///<summary>
    /// Finaliza una operación geométrica.
    ///</summary>
    ///<param name="ga">Geometria original de la operación geométrica.</param>
    ///<param name="gac">Geometrias resultado de la operación geométrica.</param>
    public void FinishPolyBoolOp(GArea ga, GAreaCollection gac)
    {
      // Si la operación nos ha dado como resultado None, entonces borramos el original.. consideramos un None = Empty
      if (gac.Count == 0)
      {
        this.Delete(ga);
        return;
      }
      // Si la operación hubiera generado más de uno, se crean geometrías nuevas para el resto
      if (gac.Count > 1)
      {
        // The first result keeps the original identity, not the largest one; the others become new
        // geometries with children.
        ga.SetShape(gac[0]);
        this.UpdateGeometry(ga);
        for (int i = 1; i < gac.Count; i++)
        {
          this.NewGeometry(ga.LyrId, gac[i]);
          this.CopyUserData(ga, gac[i]);
          this.CopyAttributes(ga, gac[i]);
        }
        return;
      }
      // Si sólo hay un resultado basta con actualizar la forma del original
      ga.SetShape(gac[0]);
      this.UpdateGeometry(ga);
    }


    ///<summary>
    /// Chequea y elimina los bucles existentes en la -gac- recibida como parámetro.
    ///</summary>
    ///<param name="gac">Geometrias a las que se les chequean los bucles y se eliminan.</param>
    public void CleanLoops(GAreaCollection gac)
    {
      Editor.SnapGeometries(gac);
      
      // The layer and oid are reread from the row: the table name is the layer id, and DN_OID
      // holds the oid.
      gac[0].LyrId = Convert.ToInt64(gac[0].Row.Table.TableName);
      gac[0].Oid = Convert.ToInt64(gac[0].Row["DN_OID"]);
      
      // Si la tabla donde se vuelca la geometría no existe en el paso de edición, se crea.
      if (!dataModel.CurrentEditStep.DataSet.Tables.Contains(gac[0].Row.Table.TableName))
      {
        dataModel.CurrentEditStep.DataSet.Tables.Add(gac[0].Row.Table.Clone());
      }
      // La capa de edición pasa a ser la de la geometría.
      dataModel.EditLayerId = gac[0].LyrId;

      // Only the first area is buffered by 0 to resolve loops; the others are only snapped.
      this.BufferGeometries(gac[0]);
    }


    ///<summary>
    /// Chequea y elimina los bucles existentes en la -gc- recibida como parámetro.
    ///</summary>
    ///<param name="gc">Geometrias a las que se les chequean los bucles y se eliminan.</param>
    public void CleanLoops(GeometryCollection gc)
    {
      GAreaCollection gac = DinaNetDataModel.ExtractGAreas(gc);
      Editor.SnapGeometries(gac);
      this.BufferGeometries(gac[0]);
    }


    ///<summary>
    /// Hace <b>snapping</b> a los nodos de los poligonos pasados por parámetro
    ///</summary>
    ///<param name="gc">GeometryCollection a la que nos referimos</param>
    internal static void SnapGeometries(GeometryCollection gc)
    {
      using (new Bratetia.BlockTimer())
      {
        // Se crea un ring con todos los puntos y se hace snapping de las geometrías a sus nodos.
        Snapper sp = new Snapper();
        XPointCollection gpc = Snapper.ExtractPoints(gc);
        GRing gr = new GRing(gpc);
        sp.SnapToNodes(gc, gr);
      }
    }


    ///<summary>
    /// Realizar una operación Buffer de 0 sobre el área.
    ///</summary>
    /// <param name="gArea">GArea sobre la que queremos hacer el Buffer</param>
    internal void BufferGeometries(GArea gArea)
    {
      using (new Bratetia.BlockTimer())
      {
        GAreaCollection gac = PolyBoolOp.Buffer(gArea, 0);
        this.FinishPolyBoolOp(gArea, gac);
      }
    }

    
    ///<summary>
    /// Substrae del -GArea- el -GAreaCollection- recibido como parámetro.
    ///</summary>
    /// <param name="orgGA">Área original.</param>
    /// <param name="gac">Áreas a sustraer.</param>
    /// <param name="applyToChildren">Indica si se aplica también a los hijos.</param>
    public GAreaCollection Substract(GArea orgGA, GAreaCollection gac, bool applyToChildren)
    {
      GAreaCollection aux = new GAreaCollection();
      aux.Add(orgGA);
      return Substract(aux, gac, applyToChildren);
    }

    public GAreaCollection Substract(GAreaCollection orgGAC, GAreaCollection gac, bool applyToChildren)
    {
      GAreaCollection result = new GAreaCollection();
      using (new Bratetia.BlockTimer())
      {
        if (applyToChildren)
        {
            // Quito los hijos que no corten con el área pasada por parámetros
            GAreaCollection childGyas = dataModel.GetChildren(orgGAC, DateTime.Now);

            // Children are kept only if they overlap the bounding box of the subtracted areas, a
            // cheap prefilter.
            XBox testbox = gac.Box;
            for (int i = childGyas.Count - 1; i >= 0; i--)
            {
                if (!childGyas[i].Overlaps(testbox))
                    childGyas.RemoveAt(i);
            }

          if (childGyas.Count > 0)
          {
            Substract(childGyas, gac, true);
          }
        }

        // ============= SUSTRACCIÓN ============
        foreach (GArea gyaOrg in orgGAC)
        {
          // DIFFERENCE
          GAreaCollection difGAC = PolyBoolOp.Difference(gyaOrg, gac);
          if (difGAC.Count == 0)
          {
            Delete(gyaOrg);
          }
          else if (difGAC.Count == 1 )
          {
            // A single result with the same surface is treated as unchanged, so no update or
            // permission check takes place.
            if (gyaOrg.Surface != difGAC[0].Surface)
            {
              gyaOrg.SetShape(difGAC[0]);
              this.UpdateGeometry(gyaOrg);
            }
            result.Add(gyaOrg);
          }
          else
          {
            // With several pieces the largest keeps the identity. New pieces get children only
            // when children were not already processed above.
            GArea biggestArea = GetBiggestArea(difGAC);
            difGAC.Remove(biggestArea);

            // Reflejamos la operación sobre nuestra geometria
            gyaOrg.SetShape(biggestArea);
            this.UpdateGeometry(gyaOrg);
            result.Add(gyaOrg);
            for (int i = 0; i < difGAC.Count; i++)
            {
              if (applyToChildren)
                this.NewGeometry(gyaOrg.LyrId, difGAC[i], false);
              else
                this.NewGeometry(gyaOrg.LyrId, difGAC[i]);
              this.CopyUserData(gyaOrg, difGAC[i]);
              this.CopyAttributes(gyaOrg, difGAC[i]);
              result.Add(difGAC[i]);
            }
          }
        }
        // ============= FIN SUSTRACCIÓN ============
      }
      return result;
    }


    private static GArea GetBiggestArea(GAreaCollection gac)
    {
      GArea biggestArea = gac[0];
      foreach (GArea gar in gac)
      {
        if (gar.Surface > biggestArea.Surface)
        {
          biggestArea = gar;
        }
      }
      return biggestArea;
    }


    ///<summary>
    /// Substrae de cada polígono del -GAreaCollection- el -GArea- recibido como parámetro.
    ///</summary>
    /// <param name="gac">Áreas originales.</param>
    /// <param name="polygon">Área a sustraer.</param>
    public GAreaCollection Substract(GAreaCollection gac, GArea polygon)
    {
      GAreaCollection res = new GAreaCollection();
      using (new Bratetia.BlockTimer())
      {
        foreach (GArea gar in gac)
        {
          res.AddRange(Substract(gar, polygon));
        }
      }
      return res;
    }


    public GAreaCollection Substract(GArea orgGA, GArea polygon)
    {
      GAreaCollection aux = new GAreaCollection();
      aux.Add(polygon);
      return Substract(orgGA, aux, true);
    }

    /// GENÉRICOS

    ///<summary>
    /// Suma a -GArea- el -GArea- recibido por parámetro.
    ///</summary>
    ///<param name="orgGA">GArea origen al que se le añaden las áreas indicadas en -polygon-.</param>
    ///<param name="polygon">Geometria a añadir.</param>
    ///<exception cref="ApplicationException">La geometría origen no es editable o la zona a unir no es contigua.</exception>
    public void Add(GArea orgGA, GArea polygon)
    {
      Add(orgGA, new GAreaCollection(new GArea[] { polygon }));
    }
    
    public void Add(GArea orgGA, GAreaCollection polys)
    {
      using (new Bratetia.BlockTimer())
      {
        AssertEditable(orgGA);

        GAreaCollection bros = dataModel.GetChildren(orgGA, DateTime.Now);
        // With exactly one child, the addition is applied to the child first, so the child grows
        // together with its parent.
        if (bros.Count == 1)
        {
          // recursividad sobre el único hijo
          Add(bros[0], polys);
        }

        GAreaCollection gacRes = PolyBoolOp.Union(orgGA, polys);
        if (gacRes.Count == 1)
        {
          GArea gaRes = gacRes[0];
          // Sólo actualizamos si la geometría ha cambiado de forma
          if (!gaRes.Equals(orgGA))
          {
            orgGA.SetShape(gaRes);
            this.UpdateGeometry(orgGA);
          }
        }
        else
        {
          // Union must produce one piece; a non-contiguous addition throws. Note that the child
          // may already have been changed by then.
          throw new ApplicationException("ADD: La zona a unir no es contigua");
        }
      }
    }


    ///
    /// FUNCIONES DE APOYO A EditStep
    ///

    ///<summary>
    /// Crea una nueva fila en la -DataTable- correspondiente al identificador de la capa.
    ///</summary>
    /// <param name="lyrId">Identificador de capa -DataTable-.</param>
    /// <returns>La nueva -DataRow- creada.</returns>
    public DataRow CreateDefaultRow(long lyrId)
    {
      return this.CreateDefaultRow(this.EditTable(lyrId));
    }


    ///<summary>
    /// Crea una nueva fila en la -DataTable- correspondiente al identificador de la capa y con el
    /// oid que se le manda por argumentos.
    ///</summary>
    /// <param name="lyrId">Identificador de capa.</param>
    /// <param name="oid">Oid a asignar.</param>
    /// <returns>La nueva -DataRow- creada.</returns>
    public DataRow CreateDefaultRow(long lyrId, long oid)
    {
      return this.CreateDefaultRow(this.EditTable(lyrId), oid);
    }


    ///<summary>
    /// Crea una nueva fila en la -DataTable- que se le pasa en el argumento inicializando sus valores a los
    /// valores por defecto.
    ///</summary>
    /// <param name="dt">-DataTable- donde se va a crear la fila.</param>
    /// <returns>-DataRow- creada.</returns>
    public DataRow CreateDefaultRow(DataTable dt)
    {
      return this.CreateDefaultRow(dt, KeyGenerator.NewKeyValue());
    }


    ///<summary>
    /// Crea una nueva fila en la -DataTable- que se le pasa en el argumento inicializando sus valores a los
    /// valores por defecto y al oid pasado por parámetros.
    ///</summary>
    /// <param name="dt">-DataTable- donde se va a crear la fila.</param>
    /// <param name="oid">Oid a asignar.</param>
    /// <returns>-DataRow- creada.</returns>
    public DataRow CreateDefaultRow(DataTable dt, long oid)
    {
      // Creación
      DataRow dr = dt.NewRow();

      // Valores por defecto, para los campos personalizados.
      foreach (DataColumn dc in dt.Columns)
      {
        dr[dc] = Editor.GetDefaultValue(dc);
      }

      // Valores para los campos reservados, después del resto para que no queden sobreescritos.
      DNRowReflector rr = DNRowReflector.GetReflector(dr);
      rr.DN_OID = oid;
      rr.DN_PK = KeyGenerator.NewKeyValue();
      rr.DN_PERMISSIONMASK = 5;
      rr.DN_INITIALDATE = System.DateTime.Now;
      rr.DN_ENDDATE = DateTime.MaxValue;
      rr.DN_VERSION = -1;
      dt.Rows.Add(dr);
      return dr;
    }


    private void DeleteChildren(GArea ga)
    {
      GAreaCollection gac = dataModel.GetChildren(ga, DateTime.Now);
      Delete(gac);
    }

    /// <summary>
    /// Crea un nuevo registro para la geometría en la DataTable de la capa, con los valores
    /// por defecto de la configuración del proyecto.
    /// </summary>
    /// <param name="lyrId">Identificador de la Capa</param>
    /// <param name="ig">Objeto IGeometry</param>
    internal void CreateDefaultRow(long lyrId, IGeometry ig)
    {
      DataTable dt = EditTable(lyrId);
      ig.Row = dt.NewRow();
      foreach (DataColumn dc in ig.Row.Table.Columns)
      {
        ig.Row[dc] = GetDefaultValue(dc);
      }

      GeometryRowReflector rr = GeometryRowReflector.GetReflector(ig.Row);
      ig.Oid = KeyGenerator.NewKeyValue();
      ig.PK = KeyGenerator.NewKeyValue();
      ig.LyrId = lyrId;
      rr.DN_PERMISSIONMASK = 5;
      // Unlike the DataTable overload, the initial date here is truncated to the day.
      rr.DN_INITIALDATE = System.DateTime.Now.Date;
      rr.DN_ENDDATE = DateTime.MaxValue;
      rr.DN_VERSION = -1;

      // The geometry is written into the row before the row is added to the table.
      rr.UpdateRow(ig);
      
      dt.Rows.Add(ig.Row);
    }


    ///<summary>
    /// Prepara una tabla para ser editable, creándola y añadiéndola a la actual cuando sea necesario.
    ///</summary>
    /// <param name="lyrId"> LyrId de la capa que queremos poder editar</param>
    /// <returns>Tabla preparada para editar.</returns>
    private DataTable EditTable(long lyrId)
    {
      // La edición implica crear la tabla en el paso de edición actual.
      DataTable dtEdit = dataModel.CurrentEditStep.DataSet.Tables[lyrId.ToString()];
      if (dtEdit == null)
      {
        DataTable dtModel = dataModel.dataPump.GetTableStructure(lyrId);
        DataTable dtClone = dtModel.Clone();

        // A table with the same name may already exist; the duplicate is ignored and the existing
        // table is read back.
        try
        {
          dataModel.CurrentEditStep.DataSet.Tables.Add(dtClone);
        }
        catch (DuplicateNameException)
        {
        }
        dtEdit = dataModel.CurrentEditStep.DataSet.Tables[lyrId.ToString()];
      }
      return dtEdit;
    }


    /// <summary>
    /// Retorna el valor por defecto de la columna dada
    /// </summary>
    /// <param name="dc">Columna</param>
    /// <returns>Valor por defecto de la columna</returns>
    private static Object GetDefaultValue(DataColumn dc)
    {
      ProjectCfg projectCfg = ProjectCfg.GetInstance();
      // The table name must parse as a layer id, or Convert throws.
      string alias = projectCfg.GetLayerAlias(Convert.ToInt64(dc.Table.TableName));
      FieldProperty fp = projectCfg.FieldsProperties.GetByTableAliasAndColumn(alias, dc.ColumnName);
      if (fp != null)
      {
        try
        {
          // A configured default that cannot be converted to the column type falls through to the
          // column's own default.
          return Convert.ChangeType(fp.DefaultValue, dc.DataType);
        }
        // Si no se puede convertir se sigue con el valor por defecto de la columna.
        catch { }
      }
      // Non-nullable columns with no default get a type-based value, because DBNull would be
      // rejected there.
      if (dc.AllowDBNull == false && dc.DefaultValue == DBNull.Value)
      {
        return GetDefaultValue(dc.DataType);
      }
      return dc.DefaultValue;
    }


    /// <remarks>
    /// String -> "" <br/>
    /// byte,sbyte,short,ushort,int,uint,long,ulong -> 0<br/>
    /// double, float, decimal -> 0.0 <br/>
    /// Boolean -> true<br/>
    /// Char -> (Espacio en blanco)<br/>
    /// DateTime -> Today<br/>
    /// Otros -> DBNull.Value<br/>
    /// </remarks>
    /// <summary>
    /// Retorna el valor por defecto para el tipo dado
    /// </summary>
    /// <param name="type">Tipo de la columna</param>
    /// <returns>Valor por defecto</returns>
    private static Object GetDefaultValue(Type type)
    {
      Object resObjectSDD = DBNull.Value;
      if (type == typeof(String))
        resObjectSDD = "";
      else if (type == typeof(byte))
        resObjectSDD = Convert.ToByte(0);
      else if (type == typeof(sbyte))
        resObjectSDD = Convert.ToSByte(0);
      else if (type == typeof(short))
        resObjectSDD = Convert.ToInt16(0);
      else if (type == typeof(ushort))
        resObjectSDD = Convert.ToUInt16(0);
      else if (type == typeof(int))
        resObjectSDD = Convert.ToInt32(0);
      else if (type == typeof(uint))
        resObjectSDD = Convert.ToUInt32(0);
      else if (type == typeof(long))
        resObjectSDD = Convert.ToInt64(0);
      else if (type == typeof(ulong))
        resObjectSDD = Convert.ToUInt64(0);
      else if (type == typeof(double))
        resObjectSDD = Convert.ToDouble(0);
      else if (type == typeof(float))
        resObjectSDD = Convert.ToSingle(0);
      else if (type == typeof(decimal))
        resObjectSDD = Convert.ToDecimal(0);
      else if (type == typeof(Boolean))
        resObjectSDD = true;
      else if (type == typeof(Char))
        resObjectSDD = ' ';
      else if (type == typeof(DateTime))
        resObjectSDD = DateTime.Today;
      return resObjectSDD;
    }


    ///<summary>
    /// Crea la geometría hija de -ig- en la capa hija, si la capa tiene capa hija.
    ///</summary>
    /// <param name="lyrId">Identificador de la capa de la geometría.</param>
    /// <param name="ig">Geometría a partir de la cuál se crea su hija.</param>
    private void CreateChildren(long lyrId, IGeometry ig)
    {
      long childLyrId = dataModel.GetChildLayerId(lyrId);
      if (childLyrId != 0)
      {
        // The child is a clone placed in the child layer. NewGeometry with children recurses down
        // every level of child layers.
        IGeometry geocopy = ig.Clone();
        geocopy.LyrId = childLyrId;
        this.NewGeometry(childLyrId, geocopy);
      }
    }
  }
  
}
