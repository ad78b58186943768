/*
 * Keeps the selected entities of one vector layer, keyed by entity ID, and reports each effective
 * change to the owning document through OnSelectionChanged. Add and AddRange without clearing
 * toggle entities in and out of the set. AddRange with clearing replaces the whole set and
 * notifies only when the IDs actually differ. Remove, RemoveRange and ReverseSelection work on the
 * same dictionary.
 */
using System;
using System.Collections.Generic;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.DinaMap.DocumentModel
{
  /// <summary>
  /// Representa la selección de un objeto geométrico del documento.
  /// </summary>
  public class Selection
  {
    public Selection(Document document, VectorLayer vectorLayer)
    {
      this.document = document;
      Layer = vectorLayer;
      // The dictionary is keyed by ID, so two entity objects with the same ID count as one
      // selected item.
      list = new Dictionary<long, IGeometryEntity>();
    }

    public VectorLayer Layer { get; private set; }

    public IGeometryEntity this[int index]
    {
      get
      {
        // Positions follow the dictionary's enumeration order, and each lookup walks the values
        // from the start.
        if (index < 0 || index >= list.Count)
          throw new ArgumentOutOfRangeException();

        foreach (var elem in list.Values)
          if (index-- == 0)
            return elem;

        return null;
      }
    }

    public int Count { get { return list.Count; } }

    public void Clear()
    {
      if (list.Count == 0)
        return;

      list.Clear();
      OnSelectionChanged();
    }

    private readonly Document document;
    private readonly Dictionary<long, IGeometryEntity> list;

    public bool Contains(IGeometryEntity entity)
    {
      return list.ContainsKey(entity.ID);
    }

    /// <summary>
    /// Besides an ID match, this also matches any selected entity that holds the same shape
    /// reference, since == on an interface type compares references.
    /// </summary>
    public bool ContainsShape(IGeometryEntity entity)
    {
      if (list.ContainsKey(entity.ID))
        return true;

      foreach (var item in list)
      {
        if (item.Value.Shape == entity.Shape)
          return true;
      }
      return false;
    }

    /// <summary>
    /// This toggles rather than adds: an entity already selected by ID gets removed.
    /// </summary>
    public void Add(IGeometryEntity entity) { Add(entity, false); }

    public bool Remove(IGeometryEntity entity)
    {
      if (list.Remove(entity.ID))
      {
        OnSelectionChanged();
        return true;
      }

      return false;
    }

    public IGeometryEntity[] GetEntities()
    {
      IGeometryEntity[] newList = new IGeometryEntity[list.Count];
      list.Values.CopyTo(newList, 0);
      return newList;
    }


    public void Add(IGeometryEntity entity, bool clearList)
    {
      // A null entity becomes a null collection, so Add(null, true) empties the selection.
      IList<IGeometryEntity> list = entity == null ? null : new IGeometryEntity[]{entity};
      this.AddRange(list, clearList);
    }

    public void AddRange(IList<IGeometryEntity> collection, bool clearList)
    {
      bool changed = false;
      if (clearList)
      {
        if (collection == null || collection.Count == 0)
        {
          changed = list.Count > 0;
          list.Clear();
        }
        else
        {
          // Example: selected IDs {1,2} and collection IDs {2,1} have equal counts and no new ID,
          // so nothing is rebuilt and no notification is sent.
          if (list.Count != collection.Count)
            changed = true;
          else
          {
            foreach (var entity in collection)
            {
              if (entity != null && !list.ContainsKey(entity.ID))
              {
                changed = true;
                break;
              }
            }
          }

          if (changed)
          {
            list.Clear();
            foreach (var entity in collection)
            {
              if (entity != null)
                list[entity.ID] = entity;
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

            // Each non-null entity flips its membership and marks a change. An entity that appears
            // twice therefore ends where it started but still triggers a notification.
            if (!list.ContainsKey(entity.ID))
              list[entity.ID] = entity;
            else
              list.Remove(entity.ID);

            changed = true;
          }
        }
      }

      if (changed)
      {
        OnSelectionChanged();
      }
    }

    public void RemoveRange(IEnumerable<IGeometryEntity> collection)
    {
      bool changed = false;
      // A null collection throws here. Entities that are not in the selection are ignored.
      foreach (var entity in collection)
      {
        if (list.Remove(entity.ID))
          changed = true;
      }

      if (changed)
      {
        OnSelectionChanged();
      }
    }

    public void ReverseSelection(IEnumerable<IGeometryEntity> collection)
    {
      foreach (var entity in collection)
      {
        if (!list.Remove(entity.ID))
          list[entity.ID] = entity;
      }

      // Notifies even when the collection is empty.
      OnSelectionChanged();
    }

    public void RefreshSelection()
    {
      OnSelectionChanged();
    }

    private void OnSelectionChanged()
    {
      // With no document, changes are made without any notification.
      if (document != null)
        document.NotifySelectionChanged(this);
    }
  }
}
