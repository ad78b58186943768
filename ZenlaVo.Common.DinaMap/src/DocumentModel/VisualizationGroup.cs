using System;
using System.Collections.Generic;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;

namespace ZenlaVo.Common.DinaMap.DocumentModel
{
  /// <summary>
  /// Visualizaciones que comparten extensiones comunes
  /// (La visualización actual del documento es un grupo que tiene todas las extensiones).
  /// Además, el <see cref="IDocument.CurrentExtension"/> está enlazado a una de estas extensiones.
  /// </summary>
  public class VisualizationGroup
  {
    public Document Document { get; private set; }
    public string GroupName { get; set; }
    public List<Visualization> Visualizations { get; private set; }

    static VisualizationGroup()
    {
      Helpers.TranslateMessages<VisualizationGroup>();
    }

    public VisualizationGroup(Document document, string groupName)
    {
      this.Document = document;
      this.GroupName = groupName;

      Visualizations = new List<Visualization>();
      listExtensions = new List<BoxEntity>();
      indexExtension = -1;
    }

    public VisualizationGroup(Visualization visualization)
      : this(visualization.Document, visualization.GroupName)
    {
      Visualizations.Add(visualization);
    }

    public void AddVisualization(Visualization visualization)
    {
      RemoveVisualization(visualization);
      Visualizations.Add(visualization);
    }

    public void RemoveVisualization(Visualization visualization)
    {
      Visualizations.Remove(visualization);
    }

    /// <summary>
    /// Número de visualizaciones del grupo.
    /// </summary>
    public int Count
    {
      get { return Visualizations.Count; }
    }

    #region Extensions

    private readonly List<BoxEntity> listExtensions;
    private int indexExtension;

    /// <summary>
    /// Obtiene la extensión antérior; o null si no existe.
    /// (El documento actual tiene todas las extensiones).
    /// </summary>
    public BoxEntity PreviousExtension
    {
      get
      {
        // indexExtension is -1 before any extension is set, so there is no previous one.
        if (listExtensions.Count <= 0 || indexExtension <= 0)
          return null;
        else
          return new BoxEntity(listExtensions[indexExtension - 1]);
      }
    }

    /// <summary>
    /// Establece la extensión actual dentro del grupo.
    /// </summary>
    public void SetPreviousExtension()
    {
      BoxEntity prevExtension = this.PreviousExtension;
      if (prevExtension == null)
        return;

      foreach (var view in this.Visualizations)
        this.Document.NotifyVisualizationExtensionChanging(view, prevExtension);

      // Notifications bracket the index move, so Changing listeners still see the old current
      // extension.
      indexExtension = System.Math.Max(-1, indexExtension - 1);

      foreach (var view in this.Visualizations)
        this.Document.NotifyVisualizationExtensionChanged(view, prevExtension);
    }

    /// <summary>
    /// Obtiene la extensión siguiente; o null si no existe.
    /// (El documento actual tiene todas las extensiones).
    /// </summary>
    public BoxEntity NextExtension
    {
      get
      {
        // At the last entry there is nothing forward.
        if (listExtensions.Count <= 0 || indexExtension >= listExtensions.Count - 1)
          return null;
        else
          return new BoxEntity(listExtensions[indexExtension + 1]);
      }
    }

    /// <summary>
    /// Establece la extensión actual dentro del grupo.
    /// </summary>
    public void SetNextExtension()
    {
      BoxEntity nextExtension = this.NextExtension;
      if (nextExtension == null)
        return;

      foreach (var view in this.Visualizations)
        this.Document.NotifyVisualizationExtensionChanging(view, nextExtension);

      indexExtension = System.Math.Min(listExtensions.Count, indexExtension + 1);

      foreach (var view in this.Visualizations)
        this.Document.NotifyVisualizationExtensionChanged(view, nextExtension);
    }

    /// <summary>
    /// Obtiene la extensión actual del grupo; o null si no existe extensión.
    /// (El documento actual tiene todas las extensiones)
    /// </summary>
    public BoxEntity CurrentExtension
    {
      get
      {
        int count = listExtensions.Count;
        // Clamped to at least 0 so the -1 start state still reads entry 0 once entries exist.
        int iCurext = System.Math.Max(0, System.Math.Min(count, indexExtension));
        return count <= 0 ? null : new BoxEntity(listExtensions[iCurext]);
      }
      set 
      {
        var curExtension = CurrentExtension;
        // Setting the same extension again neither notifies nor adds a history entry.
        if (curExtension != null && curExtension.Equals(value))
          return;

        if (Visualizations.Count > 0)
        {
          var view = Visualizations[0];
          double areaKm;
          try
          {
            // Only the first visualization is used to measure the area; value must be non-null.
            areaKm = CalcArea(view, value, value.SRID);
          }
          catch (Exception ex)
          {
            ExceptionHandler.LogException(ex);
            // A failed area calculation is treated as the maximum, which passes the MaxExtension
            // check because that test is strictly greater.
            areaKm = MaxExtension;
          }

          // The upper limit applies only when UseFastTrf is on; the lower limit always applies.
          if (this.Document.UseFastTrf && areaKm > MaxExtension)
          {
            Document.Logger.Log(LoggerLevel.Warning, MSG_ExtensionTooBig);
            return;
          }
          else if (areaKm < MinExtension)
          {
            Document.Logger.Log(LoggerLevel.Warning, MSG_ExtensionTooLittle);
            return;
          }
        }

        foreach (var view in this.Visualizations)
          this.Document.NotifyVisualizationExtensionChanging(view, value);

        // First extension goes at index 0 with no removal.
        if (indexExtension < 0)
        {
          indexExtension = 0;
        }
        else
        {
          // descartar extensiones siguientes, si necesario
          ++indexExtension;
          // Moving forward then cutting everything after the current position drops the forward
          // history, as a browser does. Example: 5 entries at index 2 gives index 3, entries 3 and
          // 4 removed, new one appended at 3.
          int numRem = System.Math.Max(0, listExtensions.Count - indexExtension);
          int iBegin = System.Math.Max(0, indexExtension);
          listExtensions.RemoveRange(iBegin, numRem);
        }

        listExtensions.Add(value);

        foreach (var view in this.Visualizations)
          this.Document.NotifyVisualizationExtensionChanged(view, value);
      }
    }

    /// <summary>
    /// Compared against Width times Height in UTM units, which is square metres when the UTM
    /// projection uses metres.
    /// </summary>
    public const double MaxExtension = 200000000000000.0;

    public const double MinExtension = 0.000030;

    private static string MSG_ExtensionTooLittle = "Extensión muy pequeña";
    private static string MSG_ExtensionTooBig = "Extensión muy grande";

    /// <summary>
    /// Devuelve si se considera válido el área del cuadro de dibujo.
    /// </summary>
    public static bool IsAreaValid(Document document, BoxEntity box)
    {
      var view = document.SelectedVisualization;
      // The box already shown is always valid, whatever its size.
      if (view.CurrentExtension.Equals(box))
        return true;

      double areaKm;
      try
      {
        areaKm = CalcArea(view, box, box.SRID);
      }
      catch (Exception ex)
      {
        ExceptionHandler.LogException(ex);
        areaKm = MaxExtension;
      }

      if (document.UseFastTrf && areaKm > MaxExtension)
        return false;

      if (areaKm < MinExtension)
        return false;

      return true;
    }

    /// <summary>
    /// Calcula el área de la extensión
    /// </summary>
    private static double CalcArea(Visualization view, DoubleBox extension, int srid)
    {
      int originalSRID = srid;
      // The box is projected to the UTM zone of its center so that area is measured in a metric
      // projection.
      int utmSRID = SridInfo.GetUtmSRID(srid, extension.Center, view.GeoTrfFactory);

      if (originalSRID != utmSRID)
      {
        IGeoTrf projector;
        projector = view.GeoTrfFactory.CreateProjector(originalSRID, utmSRID, Mallas._2009);
        extension = projector.Trf(extension);
      }

      return extension.Width * extension.Height;
    }
    #endregion

  }
}
