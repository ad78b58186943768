using System;
using System.Collections.Generic;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Providers;

namespace ZenlaVo.Common.DinaMap.DocumentModel.EventArguments
{
	/// <summary>
	/// This carries the sub-geometry selection reported by an event.
	/// </summary>
	public class SelectionSubGeometriesEventArgs : EventArgs
	{
		public SelectionSubGeometriesEventArgs(SelectionSubGeometries selection)
		{
			this.Selection = selection;
		}

		public SelectionSubGeometries Selection { get; private set; }
	}

	/// <summary>
	/// This carries a layer and its geometries. A handler can set Cancel, and the code that raised
	/// the event can check it afterwards.
	/// </summary>
	public class GeometriesEventArgs : EventArgs
	{
		public VectorLayer Layer { get; private set; }
		/// <summary>
		/// This holds the sequence as given, without copying it. Deferred queries are evaluated
		/// when a handler enumerates them.
		/// </summary>
		public IEnumerable<IGeometryEntity> Entities { get; private set; }
		public bool Cancel { get; set; }

		public GeometriesEventArgs(VectorLayer layer, IEnumerable<IGeometryEntity> entities)
		{
			Layer = layer;
			Entities = entities;
		}
	}

	/// <summary>
	/// Provides all necessary data of a raster provider involved in an event.
	/// </summary>
	public class RasterProviderEventArgs : EventArgs
	{
		/// <summary>
		/// Provider involved.
		/// </summary>
		public IRasterProvider Provider { get; private set; }

		/// <summary>
		/// Initializes a new instance of the
		/// <see cref="RasterProviderEventArgs">RasterProviderEventArgs</see>
		/// class with the specified arguments.
		/// </summary>
		/// <param name="provider">
		/// Provider involved.
		/// </param>
		public RasterProviderEventArgs(IRasterProvider provider)
		{
			Provider = provider;
		}
	}

	/// <summary>
	/// Provides all necessary data of a vector provider involved in an event.
	/// </summary>
	public class VectorProviderEventArgs : EventArgs
	{
		/// <summary>
		/// Provider involved.
		/// </summary>
		public IVectorProvider Provider { get; private set; }

		/// <summary>
		/// Initializes a new instance of the
		/// <see cref="VectorProviderEventArgs">VectorProviderEventArgs</see>
		/// class with the specified arguments.
		/// </summary>
		/// <param name="provider">
		/// Provider involved.
		/// </param>
		public VectorProviderEventArgs(IVectorProvider provider)
		{
			Provider = provider;
		}
	}

	/// <summary>
	/// Provides all necessary data of a visualization extension change involved in an event.
	/// </summary>
	public class VisualizationExtensionChangeEventArgs : EventArgs
	{
		/// <summary>
		/// Visualization involved.
		/// </summary>
		public Visualization Visualization { get; set; }

		/// <summary>
		/// Extension involved.
		/// </summary>
		public BoxEntity Extension { get; set; }

		/// <summary>
		/// Initializes a new instance of the
		/// <see cref="VisualizationExtensionChangeEventArgs">VisualizationExtensionChangeEventArgs</see>
		/// class with the specified arguments.
		/// </summary>
		/// <param name="visualization">
		/// Visualization involved.
		/// </param>
		public VisualizationExtensionChangeEventArgs(Visualization visualization, BoxEntity extension)
		{
			this.Visualization = visualization;
			Extension = extension;
		}
	}

	/// <summary>
	/// Provides all necessary data of a visualization position change involved in an event.
	/// </summary>
	public class VisualizationPositionChangedEventArgs : EventArgs
	{
		/// <summary>
		/// Visualization involved.
		/// </summary>
		public Visualization Visualization { get; set; }

		/// <summary>
		/// Position involved.
		/// </summary>
		public DoublePoint Position { get; set; }

		/// <summary>
		/// Initializes a new instance of the
		/// <see cref="VisualizationPositionChangedEventArgs">VisualizationPositionChangedEventArgs</see>
		/// class with the specified arguments.
		/// </summary>
		/// <param name="visualization">
		/// Visualization involved.
		/// </param>
		public VisualizationPositionChangedEventArgs(Visualization visualization, DoublePoint p)
		{
			this.Visualization = visualization;
			Position = p;
		}
	}

	/// <summary>
	/// This carries the selection reported by a selection event.
	/// </summary>
	public class SelectionEventArgs : EventArgs
	{
		public SelectionEventArgs(Selection selection)
		{
			this.Selection = selection;
		}

		public Selection Selection { get; private set; }
	}

	/// <summary>
	/// Provides data about the event when the SRID has changed.
	/// </summary>
	public class SRIDChangedEventArgs : EventArgs
	{
		/// <summary>
		/// Initializes a new instance of the
		/// <see cref="SRIDChangedEventArgs">SRIDChangedEventArgs</see>
		/// class with the specified SRIDs.
		/// </summary>
		/// <param name="fromSRID">
		/// Old SRID.
		/// </param>
		/// <param name="toSRID">
		/// New SRID.
		/// </param>
		public SRIDChangedEventArgs(int fromSRID, int toSRID)
		{
			this.FromSRID = fromSRID;
			// ToSRID has a public setter, so handlers can replace the requested SRID. The code
			// that raised the event should read it again after the handlers have run.
			this.ToSRID = toSRID;
		}

		/// <summary>
		/// Gets the old SRID.
		/// </summary>
		/// <value>Old SRID.</value>
		public int FromSRID { get; private set; }

		/// <summary>
		/// Gets or sets the new SRID.
		/// </summary>
		/// <value>
		/// Old value:
		///		New SRID.
		/// New value:
		///		Requested SRID.
		///	</value>
		public int ToSRID { get; set; }
	}

	/// <summary>
	/// Provides all necessary data of a visualization involved in an event.
	/// </summary>
	public class VisualizationEventArgs : EventArgs
	{
		/// <summary>
		/// Visualization involved.
		/// </summary>
		public Visualization Visualization { get; private set; }

		/// <summary>
		/// Initializes a new instance of the
		/// <see cref="VisualizationEventArgs">VisualizationEventArgs</see>
		/// class with the specified arguments.
		/// </summary>
		/// <param name="visualization">
		/// Visualization involved.
		/// </param>
		public VisualizationEventArgs(Visualization visualization)
		{
			// This event data carries only the visualization involved.
			this.Visualization = visualization;
		}
	}

	/// <summary>
	/// Provide all neccesary data of a visual element involved in a event
	/// </summary>
	public class VisualElementEventArgs : EventArgs
	{
		#region Properties
		/// <summary>
		/// visualElement involved
		/// </summary>
		public VisualElement VisualElement { get; private set; }
		#endregion

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="VisualElementEventArgs"/> class.
		/// </summary>
		/// <param name="visualElement">visual element involved</param>
		public VisualElementEventArgs(VisualElement visualElement)
		{
			this.VisualElement = visualElement;
		}
		#endregion
	}

	/// <summary>
	/// Provides all necessary data of a raster layer involved in an event.
	/// </summary>
	public class RasterLayerEventArgs : EventArgs
	{
		/// <summary>
		/// Layer involved.
		/// </summary>
		public RasterLayer Layer { get; private set; }

		/// <summary>
		/// Initializes a new instance of the
		/// <see cref="RasterLayerEventArgs">RasterLayerEventArgs</see>
		/// class with the specified layer.
		/// </summary>
		/// <param name="layer">
		/// Layer involved.
		/// </param>
		public RasterLayerEventArgs(RasterLayer layer)
		{
			Layer = layer;
		}
	}

	/// <summary>
	/// Provides all necessary data of a vector layer involved in an event.
	/// </summary>
	public class VectorLayerEventArgs : EventArgs
	{
		/// <summary>
		/// Layer involved.
		/// </summary>
		public VectorLayer Layer { get; private set; }

		/// <summary>
		/// Initializes a new instance of the
		/// <see cref="VectorLayerEventArgs">VectorLayerEventArgs</see>
		/// class with the specified layer.
		/// </summary>
		/// <param name="layer">
		/// Layer involved.
		/// </param>
		public VectorLayerEventArgs(VectorLayer layer)
		{
			Layer = layer;
		}
	}
}
