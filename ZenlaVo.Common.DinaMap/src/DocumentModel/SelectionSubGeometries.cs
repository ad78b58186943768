/*
 * Keeps the selected sub-geometries of one vector layer in a list and reports changes to the
 * owning document. Membership tests use List.Contains, so they rely on SubGeometryEntity's
 * equality. AddRange with clearing replaces the list when it differs, while AddRange without
 * clearing and ReverseSelection toggle items. GetShapes maps the current items to their shapes.
 */
using System;
using System.Collections.Generic;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.DinaMap.DocumentModel
{
  public class SelectionSubGeometries
  {
    private readonly List<SubGeometryEntity> list;
    private readonly Document document;

    public SelectionSubGeometries(Document document, VectorLayer vectorLayer)
    {
      list = new List<SubGeometryEntity>();
      Layer = vectorLayer;
      this.document = document;
    }

    public void AddSubGeometries(SubGeometryEntity elem)
    {
      // Appends without checking membership, so the same entity can end up in the list twice.
      List.Add(elem);
      OnSelectionChanged();
    }

    public bool Contains(SubGeometryEntity entity)
    {
      return list.Contains(entity);
    }

    public VectorLayer Layer { get; private set; }

    /// <summary>
    /// Exposes the live list, so edits made through it bypass OnSelectionChanged.
    /// </summary>
    public List<SubGeometryEntity> List { get { return list; } }

    public void Clear()
    {
      // Notifies even if the list was already empty.
      List.Clear();
      OnSelectionChanged();
    }

    public void AddRange(List<SubGeometryEntity> collection, bool clearList)
    {
      bool changed = false;
      if (clearList)
      {
        if (collection == null || collection.Count == 0)
        {
          changed = List.Count > 0;
          List.Clear();
        }
        else
        {
          // If the counts are equal and every entity is already present, the list and its order
          // stay untouched and no notification is sent.
          if (List.Count != collection.Count)
            changed = true;
          else
          {
            foreach (var entity in collection)
            {
              if (entity != null && !List.Contains(entity))
              {
                changed = true;
                break;
              }
            }
          }

          if (changed)
          {
            List.Clear();
            foreach (var entity in collection)
            {
              if (entity != null)
                List.Add(entity);
            }
          }
        }
      }
      else
      {
        if (collection != null && collection.Count > 0)
        {
          foreach (var entity in collection)
          {
            if (entity == null)
              continue;

            // Each non-null entity toggles. List.Remove drops only the first equal item.
            if (!List.Contains(entity))
              List.Add(entity);
            else
              List.Remove(entity);

            changed = true;
          }
        }
      }

      if (changed)
      {
        OnSelectionChanged();
      }
    }

    /// <summary>
    /// Toggles each entity and always notifies, even for an empty collection.
    /// </summary>
    public void ReverseSelection(IEnumerable<SubGeometryEntity> collection)
    {
      foreach (var entity in collection)
      {
        if (!List.Remove(entity))
          List.Add(entity);
      }

      OnSelectionChanged();
    }

    private void OnSelectionChanged()
    {
      if (document != null)
        document.NotifySelectionChanged(this);
    }

    public int Count()
    {
      return List.Count;
    }

    public List<IGeometryShape> GetShapes()
    {
      List<IGeometryShape> shapes = new List<IGeometryShape>();
      // Keeps list order, with one shape per sub-geometry.
      foreach (var sub in List)
      {
        shapes.Add(sub.Shape);
      }
      return shapes;
    }
  }
}
