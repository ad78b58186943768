/*
 * Wraps one undoable edit on the shared data model: it is created, the edits are made, and then it
 * is disposed. The public constructor trims the current step's DataSet to its changed rows, copies
 * that into the new step, pushes the old step onto the undo stack, clears redo, makes itself
 * current and raises the initiated event. Dispose, unless Cancel was called, computes this step's
 * changes against the previous step. It can then snap the changed vertices of topology layers onto
 * nearby area nodes, asks the model to delete mini-polygons, and raises the completed and end
 * events. Row reflectors move geometries between DataRows and IGeometry objects throughout.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

using Bratetia.Geometry;

namespace Bratetia.DataModel
{
	public class EditStep : IDisposable
	{
		/// <summary>
		/// Every step works on the model returned by DinaNetDataModel.GetInstance; the constructors
		/// and Dispose both read and change its stacks and current step.
		/// </summary>
		private readonly DinaNetDataModel dataModel = DinaNetDataModel.GetInstance();
		/// <summary>
		/// Shared counter: each constructor takes its value and then increments it, so the first
		/// step made gets Id 0, the next 1, and so on.
		/// </summary>
		private static long maxId = 0;
		/// <summary>
		/// When true, Dispose returns at once: there is no snapping, no mini-polygon deletion and
		/// no completed or end event.
		/// </summary>
		private bool canceled = false;
		private readonly long id;
		private object creator;
		private GAreaCollection recintosHijosNoProcesados = new GAreaCollection();
		private int contadorRecintosGlobal = 0;
		/// <summary>
		/// Fixed at construction; when false, Dispose skips the snap pass but still deletes
		/// mini-polygons and fires its events.
		/// </summary>
		private readonly bool doSnapping;

		/// <summary>
		/// Only assigns the id and makes the model itself the creator; it neither becomes the
		/// current step nor touches the undo and redo stacks.
		/// </summary>
		internal EditStep()
		{
			id = maxId++;
			this.creator = this.dataModel;
		}

		/// <summary>
		/// Constructor which makes a deep copy of the previous EditStep.
		/// </summary>
		/// <param name="creator">who's creating the edit step</param>
		public EditStep(object creator)
			:this(creator,true)
		{
		}
		public EditStep(object creator,bool doSnapping)
			: this()
		{
			// Before the first step there is no current step, so the new one keeps the empty
			// DataSet it was created with and nothing is pushed.
			EditStep previousEditStep = this.dataModel.CurrentEditStep;
			if(previousEditStep!=null)
			{
				// GetChanges returns null when the DataSet holds no changes, so an empty DataSet
				// is used instead; either way the previous step now keeps only its changed rows.
				DataSet prevDataSet = previousEditStep.DataSet.GetChanges()??new DataSet();
				previousEditStep.DataSet = prevDataSet;
				// Working on a copy keeps edits made in this step out of the DataSet stored on the
				// undo stack.
				this.DataSet = prevDataSet.Copy();
				// Copy brings the extended properties along too; clearing them stops per-step
				// metadata from passing into the new step.
				this.DataSet.ExtendedProperties.Clear();
				this.dataModel.undoStack.Push(previousEditStep);
				// A new edit makes any undone steps unreachable, so the redo history is dropped.
				this.dataModel.redoStack.Clear();
			}
			this.creator = creator;
			this.doSnapping = doSnapping;
			// Set before the event fires, so any handler that reads CurrentEditStep gets this
			// step.
			this.dataModel.CurrentEditStep = this;
			this.dataModel.FireEditStepInitiated(this.creator);
		}

		public bool Canceled
		{
			get { return this.canceled; }
			set { this.canceled = value; }
		}

		/// <summary>
		/// Unlike InvalidBox, this reads the box even when DirtyAreas is empty.
		/// </summary>
		public XBox DirtyBox
		{
			get { return DirtyAreas.Box; }
		}
		public long Id
		{
			get { return id; }
		}

		public object Creator
		{
			get { return creator; }
			set { creator = value; }
		}

		private DataSet dataSet = new DataSet();
		public DataSet DataSet
		{
			get { return dataSet; }
			set { dataSet = value; }
		}

		private GAreaCollection dirtyAreas;
		public GAreaCollection DirtyAreas
		{
			get
			{
				// Computed from Changes on the first read and then cached, so edits made after
				// that first read do not alter the result.
				if (dirtyAreas == null)
				{
					dirtyAreas = this.dataModel.CalculateDirtyAreas(Changes);
				}
				return dirtyAreas;
			}
		}

		/// <summary>
		/// Devuelve las áreas que necesitan ser repintadas o recalculadas
		/// en el mapa, es decir, las que han sido modificadas, añadidas o borradas
		/// en el último paso de edición
		/// </summary>
		public XBox InvalidBox
		{
			get
			{
				// null means nothing needs repainting.
				if (this.DirtyAreas.Count == 0)
				{
					return null;
				}
				return this.DirtyAreas.Box;
			}
		}
        
		/// <summary>
		/// Recomputed on every read by comparing this step with the model's previous step. The
		/// result maps a layer id to a Hashtable from object id to DataRowPair, where a null NewRow
		/// marks a deletion and a null OldRow an insertion.
		/// </summary>
		public Hashtable Changes
		{
			get { return DinaNetDataModel.EditStepChanges(this, dataModel.PreviousEditStep); }
		}

		public void Dispose()
		{
			if(this.canceled)
			{
				return;
			}
			// Guardo los cambios en esta variable, para no tener que acceder
			// a la propiedad Changes un montón de veces
			Hashtable cambios = Changes;
			using (BlockTimer tm = new BlockTimer())
			{
				// This first pass is used only for its keys, the ids of the changed layers, which
				// DoSnap narrows down to topology layers.
				Hashtable changedGeometries = this.GetChangedGeometries(cambios);
				DinaNetDataModel.OnTopologyCheckBegin(new EventArgs());
				try
				{
					if (doSnapping)
					{
						XPointCollection changedPoints = this.GetChangedPoints(cambios);
						this.DoSnap(changedGeometries.Keys, changedPoints);
					}
					// Rebuilt after snapping: the geometries are unpacked again from the rows, so
					// the mini-polygon handler sees the rows' shapes after any update made by
					// DoSnap.
					changedGeometries = this.GetChangedGeometries(cambios);
					this.dataModel.OnDeleteMiniPolygons(new DinaNetDataModel.DeleteMiniPolygonsEventArgs(changedGeometries));
				}
				finally
				{
					// Runs even if snapping or mini-polygon deletion throws, so TopologyCheckBegin
					// is always paired with its end; after such an exception the edit-rules and
					// completion events below are not raised.
					DinaNetDataModel.OnTopologyCheckEnd(new EventArgs());
				}
				DinaNetDataModel.OnEditRulesBegin(new EventArgs());
				// Completed is raised before End, and both sit inside the edit-rules begin/end
				// pair.
				this.dataModel.FireEditStepCompleted(this.creator);
				this.dataModel.FireEditStepEnd(this.creator);
				DinaNetDataModel.OnEditRulesEnd(new EventArgs());
			}
			BlockTimer.TraceTimes();
		}

		/// <summary>
		/// Rows that are Deleted or Detached are dropped from gCol in place before the check, so
		/// the caller's collection changes even when every remaining geometry is valid.
		/// </summary>
		public void Validate(GeometryCollection gCol)
		{
			// A veces quedan en la colección geometrías borradas. Lo normal
			// es que estén borradas porque la fila está borrada, pero también
			// pueden estar borradas porque han sido fusionadas con otro punto
			// Descarto las geometrías borradas de la colección
			RemoveDeleted(gCol);
			for (int i = gCol.Count - 1; i >= 0; i--)
			{
				gCol[i].AssertValid();
			}
		}

		public void Cancel()
		{
			this.canceled = true;
		}

		/// <summary>
		/// Brings each geometry in gc up to date with this step. A geometry whose layer and Oid
		/// appear in Changes is removed when its new row is null; otherwise its shape is replaced
		/// by the one unpacked from the new row. Geometries not in Changes are left as they are.
		/// </summary>
		public void ApplyChangesTo(GeometryCollection gc)
		{
			// The loop runs backwards so RemoveAt does not shift elements not yet visited; Changes
			// is recomputed for each element.
			for(int i = gc.Count-1; i >= 0; i--)
			{
				IGeometry ig = gc[i];
				Hashtable layerChanges = (Hashtable)this.Changes[ig.LyrId];
				if(layerChanges != null)
				{
					DataRowPair drp = (DataRowPair)layerChanges[ig.Oid];
					if(drp != null)
					{
						if(drp.NewRow == null)
						{
							gc.RemoveAt(i);
						}
						else
						{
							ig.SetShape(Unpacker.UnPack(drp.NewRow));
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns a Hashtable from each changed layer id to the GeometryCollection built by the
		/// overload below; a layer with no real shape change maps to an empty collection.
		/// </summary>
		private Hashtable GetChangedGeometries(IDictionary editStepChanges)
		{
			using (BlockTimer tm = new BlockTimer())
			{
				Hashtable layerChanges = new Hashtable();
				foreach (long ID in editStepChanges.Keys)
				{
					layerChanges[ID] = this.GetChangedGeometries(editStepChanges, ID);
				}
				return layerChanges;
			}
		}

		/// <summary>
		/// Collects the new geometry of each row that was inserted, or that was updated to a shape
		/// no longer equal to the old one. Deleted rows and layers of type GType._null contribute
		/// nothing, and a row whose attributes changed but whose shape is equal is skipped.
		/// </summary>
		private GeometryCollection GetChangedGeometries(IDictionary editStepChanges, long lyrId)
		{
			GeometryCollection changedGeometries = new GeometryCollection();
			GType lyrType = this.dataModel.GetLayerType(lyrId);
			if (lyrType != GType._null)
			{
				Hashtable geometryChanges = (Hashtable)editStepChanges[lyrId];
				foreach (DataRowPair drp in geometryChanges.Values)
				{
					if (drp.NewRow != null && drp.NewRow.RowState != DataRowState.Deleted)
					{
						GeometryRowReflector gRR = GeometryRowReflector.GetReflector(drp.NewRow);
						IGeometry newIG = gRR.GetGeometry();
						if (drp.OldRow == null)
						{
							changedGeometries.Add(newIG);
						}
						else
						{
							GeometryRowReflector gRROld = GeometryRowReflector.GetReflector(drp.OldRow);
							IGeometry oldIG = gRROld.GetGeometry();
							if (!oldIG.Equals(newIG))
							{
								changedGeometries.Add(newIG);
							}
						}
					}
				}
			}
			return changedGeometries;
		}
		
		
		/// <summary>
		/// Devuelve la colección de puntos que han cambiado.
		/// Devuelve los Vértices de las líneas y los Centroides de los puntos.
		/// </summary>
		/// <param name="editStepChanges"> Los cambios que se pretenden hacer.</param>
		private XPointCollection GetChangedPoints(IDictionary editStepChanges)
		{
			using (BlockTimer tm = new BlockTimer())
			{
				GeometryCollection oldChanges = new GeometryCollection();
				GeometryCollection changedGeometries = new GeometryCollection();
				foreach (long ID in editStepChanges.Keys)
				{
					GType lyrType = this.dataModel.GetLayerType(ID);
					// Point layers and layers of type _null are skipped.
					if (lyrType != GType._null && lyrType != GType.point)
					{
						Hashtable geometryChanges = (Hashtable)editStepChanges[ID];
						foreach (DataRowPair drp in geometryChanges.Values)
						{
							// New and old geometries of the same layers go into separate
							// collections, and rows in Deleted state are left out of each.
							if (drp.NewRow != null && drp.NewRow.RowState != DataRowState.Deleted)
							{
								GeometryRowReflector gRR = GeometryRowReflector.GetReflector(drp.NewRow);
								changedGeometries.Add(gRR.GetGeometry());
							}
							if (drp.OldRow != null && drp.OldRow.RowState != DataRowState.Deleted)
							{
								GeometryRowReflector gRROld = GeometryRowReflector.GetReflector(drp.OldRow);
								oldChanges.Add(gRROld.GetGeometry());
							}
						}
					}
				}
				// Snapper.PointsNotInDest receives the new geometries first and the old ones
				// second; its result is the point set DoSnap works on.
				return Snapper.PointsNotInDest(changedGeometries, oldChanges);
			}
		}
			
		private void DoSnap(ICollection changedLayerIds, XPointCollection changedPoints)
		{
			using (BlockTimer tm = new BlockTimer())
			{
				// Nothing is done when no point changed or when none of the changed layers takes
				// part in a topology.
				if (changedPoints.Count > 0)
				{
					List<long> toposLyrIds = this.GetChangedTopologyLayers(changedLayerIds);
					if (toposLyrIds.Count > 0)
					{
						// The changed points' box, grown by 1 with XBox.Inflate, is the search
						// area for related geometries and is later passed to SnapToNodes as its
						// dirty box.
						XBox pointsBox = XBox.Inflate(changedPoints.Box, 1);
						GeometryCollection oGC = new GeometryCollection();
						foreach (long l in toposLyrIds)
						{
							oGC.AddRange(
								this.dataModel.OverlappingRelatedGeometries(l, pointsBox, DateTime.Today, true));
						}
						// Only the area geometries among those found are snapped.
						GAreaCollection gac = DinaNetDataModel.ExtractGAreas(oGC);
						if (gac.Count > 0)
						{
							// The areas are opened for edit before snapping; afterwards only those
							// that Changed reports as different from their rows are written back
							// through UpdateGeometry.
							this.dataModel.Editor.EditGeometry(gac);
							this.SnapToNodes(gac, new GArea(pointsBox));
							GAreaCollection toUpdate = new GAreaCollection(gac.ToList().FindAll(g => Changed(g)));

							this.dataModel.Editor.UpdateGeometry(toUpdate);
						}


					}
				}
			}
		}



		/// <summary>
		/// Snaps the vertices of the areas in gac with ClusterVertexSigpac, starting from a
		/// processed collection that holds only the dirty box. Duplicates are dropped first, then
		/// areas of layers returned by GetFixedLayers are handled apart from the rest. When
		/// clustering changes the count of unfixed areas in a way this method rejects, gac is
		/// cleared and rebuilt from the row reflectors captured beforehand, so the geometries
		/// handed back come from those rows and not from the clustered ones.
		/// </summary>
		private void SnapToNodes(GAreaCollection gac, GArea dirtyBox)
		{
			GAreaCollection gacProcesadas = new GAreaCollection(dirtyBox);
			
			//Obtener todos los gac que no están en pasos anteriores
			GAreaCollection gacUnfixed = new GAreaCollection();
			// Lista donde almacenar los GeometryRowReflector de todos los GArea para conservar su estado original
			List<GeometryRowReflector> oldDatarows = new List<GeometryRowReflector>() ;
			// Reflectors are taken before any clustering so the rows can be read back later to
			// restore gac.
			foreach (GArea gA in gac) {
				GeometryRowReflector gAReflector = GeometryRowReflector.GetReflector(gA.Row);
				oldDatarows.Add(gAReflector);
			}
			foreach (GArea gA in gac)
			{
				// Exists needs both an equal geometry and an equal layer id, so the same shape in
				// two layers is kept twice.
				if (!Exists(gA, gacUnfixed))
				{
					gacUnfixed.Add(gA);																				
				}
			}
			List<long> fixedLayers = this.dataModel.GetFixedLayers();
			List<GArea> gacUnfixedList = gacUnfixed.ToList();
			GAreaCollection gacFixed = new GAreaCollection(gacUnfixedList.FindAll(gArea => fixedLayers.Contains(gArea.LyrId)));
			gacUnfixed = new GAreaCollection(gacUnfixedList.FindAll(gArea => !fixedLayers.Contains(gArea.LyrId)));

			List<List<int>> relaciones = new List<List<int>>();

			int numUnfixed = gacUnfixed.Count;

			if(gacFixed.Count == 0)
			{
				// With no fixed areas only the unfixed areas are clustered, using the same
				// tolerance arguments as the other branch.
				ClusterVertexSigpac.ClusterVertexesOfParcela(gacUnfixed, gacProcesadas,
															0.001,0.001,0.003,ToleranceUnits.centimeter,false,false,null, 0 , 0);
				// A rise in the count means clustering added areas, and the whole run is undone.
				// The rebuilt gac holds one geometry per saved reflector, which is one per
				// original entry of gac, duplicates included.
				if (gacUnfixed.Count > numUnfixed) {
					gac.Clear();
					gacFixed.Clear();
					gacUnfixed.Clear();
					foreach (GeometryRowReflector gARR in oldDatarows) {
						gac.Add( (GArea)gARR.GetGeometry());
					}
				}
			}
			else
			{
				// This call also removes recintos that lack the cadastral key columns from
				// gacUnfixed, so the count is taken again right after it.
				relaciones = this.CrearRelacionParcelaRecintos(gacFixed, gacUnfixed);
				numUnfixed = gacUnfixed.Count;
				ClusterVertexSigpac.ClusterVertexesOfParcela(gacUnfixed, gacProcesadas,
															0.001,0.001,0.003,ToleranceUnits.centimeter,false,false,null, 0 , 0);
				// Zero-surface areas are dropped here, so an area that collapses also changes the
				// count checked next.
				this.DeleteZeroSurfaceAreas(gacUnfixed);
				// The result is kept only when the count is unchanged: relations are rebuilt for
				// the clustered areas and the fixed and unfixed areas are clustered together. Any
				// other count, higher or lower, restores gac as in the first branch.
				if(gacUnfixed.Count == numUnfixed) {
					relaciones = this.CrearRelacionParcelaRecintos(gacFixed, gacUnfixed);
					ClusterVertexSigpac.ClusterVertexesOfParcelaWithRecintos(gacFixed, gacUnfixed, relaciones, gacProcesadas,
															0.001, 0.001, 0.003, ToleranceUnits.centimeter, true, false, false);
					return;
				}
				gac.Clear();
				gacFixed.Clear();
				gacUnfixed.Clear();
				foreach (GeometryRowReflector gARR in oldDatarows) {
					gac.Add( (GArea)gARR.GetGeometry());
				}
			}
		}

		/// <summary>
		/// Removes in place, backwards so indices stay valid, the areas whose Surface is exactly 0;
		/// tiny positive surfaces are kept.
		/// </summary>
		private void DeleteZeroSurfaceAreas (GAreaCollection gacUnfixed) {
			for (int i = gacUnfixed.Count - 1; i >= 0; i--) {
				GArea ga = gacUnfixed[i];
				if (ga.Surface == 0) {
					gacUnfixed.RemoveAt(i);
				}
			}
		}
		
		/// <summary>
		/// Linear scan that stops at the first match, so the caller's dedupe loop is quadratic in
		/// the number of areas.
		/// </summary>
		private static bool Exists(GArea ga, GAreaCollection gac)
		{
			int i = 0;
			bool exist = false;
			while (i < gac.Count && !exist)
			{
				exist = ((gac[i].Equals(ga) && gac[i].LyrId == ga.LyrId));
				i++;
			}
			return exist;
		}

		/// <summary>
		/// For each parcela whose table has the six key columns, builds the list of indices into
		/// recintos that belong to it, in parcela order. A recinto belongs when its parsed parcel
		/// key equals the parcela's and its centroid lies in the parcela. It also belongs when its
		/// provincia, municipio, poligono and parcela are all 0 and its single parent from
		/// GetParents has the parcela's key. Example: recintos R0 and R1 inside P0 and R2 inside P1
		/// give [[0,1],[2]].
		/// </summary>
		private List<List<int>> CrearRelacionParcelaRecintos(GAreaCollection parcelas, GAreaCollection recintos)
		{
			List<List<int>> result = new List<List<int>>();
			if ((parcelas == null && parcelas.Count == 0) || (recintos == null && recintos.Count == 0))
				return result;
			bool[] posiblesRecintos = null;

			// Removes in place, from the caller's collection, every recinto that lacks any of the
			// seven key columns; the index lists below refer to the order that remains.
			for (int i = recintos.Count - 1; i > -1; i--)
			{
				if (!recintos[i].Row.Table.Columns.Contains("PROVINCIA") ||
					!recintos[i].Row.Table.Columns.Contains("MUNICIPIO") ||
					!recintos[i].Row.Table.Columns.Contains("AGREGADO") ||
					!recintos[i].Row.Table.Columns.Contains("ZONA") ||
					!recintos[i].Row.Table.Columns.Contains("POLIGONO") ||
					!recintos[i].Row.Table.Columns.Contains("PARCELA") ||
					!recintos[i].Row.Table.Columns.Contains("RECINTO")
					)
				{
					recintos.RemoveAt(i);
				}
			}
			posiblesRecintos = new bool[recintos.Count];
			
			List<int> itemParcela = new List<int>();

			for (int i = 0; i < parcelas.Count; i++)
			{
				if (parcelas[i].Row.Table.Columns.Contains("PROVINCIA") &&
					parcelas[i].Row.Table.Columns.Contains("MUNICIPIO") &&
					parcelas[i].Row.Table.Columns.Contains("AGREGADO") &&
					parcelas[i].Row.Table.Columns.Contains("ZONA") &&
					parcelas[i].Row.Table.Columns.Contains("POLIGONO") &&
					parcelas[i].Row.Table.Columns.Contains("PARCELA")
					)
				{
					// Byte.Parse and Int32.Parse throw on empty or non-numeric values, and
					// Byte.Parse also throws on values above 255 for provincia and zona.
					clParcela clPar = new clParcela(Byte.Parse(parcelas[i].Row["PROVINCIA"].ToString()),
													Int32.Parse(parcelas[i].Row["MUNICIPIO"].ToString()),
													Int32.Parse(parcelas[i].Row["AGREGADO"].ToString()),
													Byte.Parse(parcelas[i].Row["ZONA"].ToString()),
													Int32.Parse(parcelas[i].Row["POLIGONO"].ToString()),
													Int32.Parse(parcelas[i].Row["PARCELA"].ToString())
													);
					itemParcela = new List<int>();
                    
					for (int j = 0; j < recintos.Count; j++)
					{
						clRecinto clRec = new clRecinto(Byte.Parse(recintos[j].Row["PROVINCIA"].ToString()),
														Int32.Parse(recintos[j].Row["MUNICIPIO"].ToString()),
														Int32.Parse(recintos[j].Row["AGREGADO"].ToString()),
														Byte.Parse(recintos[j].Row["ZONA"].ToString()),
														Int32.Parse(recintos[j].Row["POLIGONO"].ToString()),
														Int32.Parse(recintos[j].Row["PARCELA"].ToString()),
														Int32.Parse(recintos[j].Row["RECINTO"].ToString()));
						if (clRec.ClPar.Equals(clPar) && parcelas[i].Contains(recintos[j].Centroid))
						{
							itemParcela.Add(j);
							posiblesRecintos[j] = true;
						}
						else if (clRec.ClPar.Pol.Provincia == 0 && clRec.ClPar.Pol.Municipio == 0 && clRec.ClPar.Pol.Poligono == 0 && clRec.ClPar.Parcela == 0)
						{
							GAreaCollection parents = this.dataModel.GetParents(recintos[j], DateTime.Now);
							if (parents != null && parents.Count == 1)
							{
								clParcela clPar2 = new clParcela(Byte.Parse(parents[0].Row["PROVINCIA"].ToString()),
								Int32.Parse(parents[0].Row["MUNICIPIO"].ToString()),
								Int32.Parse(parents[0].Row["AGREGADO"].ToString()),
								Byte.Parse(parents[0].Row["ZONA"].ToString()),
								Int32.Parse(parents[0].Row["POLIGONO"].ToString()),
								Int32.Parse(parents[0].Row["PARCELA"].ToString()));
                                
								if (clPar2.Equals(clPar))
								{
									itemParcela.Add(j);
									posiblesRecintos[j] = true;
								}
							}
						}
					}
					

					result.Add(itemParcela);
				}
			}
			// Returns null when even one remaining recinto matched no parcela; otherwise there is
			// one list per qualifying parcela.
			for (int j = 0; j < posiblesRecintos.Length; j++)
			{
				if (!posiblesRecintos[j])
				{
					return null;
				}	
			}
			return result;
		}

		private List<long> GetChangedTopologyLayers(ICollection layerIds)
		{
			// A layer in several topologies is added once per topology, so ids can repeat; the
			// order follows the topology set.
			List<long> changedLayers = new List<long>(layerIds.Count);
			foreach (TopologyDef td in this.dataModel.TopologySet.Topologies)
			{
				foreach (long l in layerIds)
				{
					if (td.LyrIds.Contains(l))
					{
						changedLayers.Add(l);
					}
				}
			}
			return changedLayers;
		}

		/// <summary>
		/// Shows true if the row is acutally changed at all.
		/// </summary>
		private static bool Changed(IGeometry ig)
		{
			GeometryRowReflector gRR = GeometryRowReflector.GetReflector(ig.Row);
			IGeometry igOrig = gRR.GetGeometry();
			bool result = !igOrig.Equals(ig);
			// When Editor.EditAllowed refuses the geometry, the change counts only if a clone
			// written into a fresh row of the same table differs from the current row by small
			// changes alone, as judged by Utils.HasOnlySmallChanges.
			if (result && !Editor.EditAllowed(ig))
			{
				IGeometry igClone = ig.Clone();
				igClone.Row = ig.Row.Table.NewRow();
				gRR.Row = igClone.Row;
				gRR.UpdateRow(igClone);
				result = Utils.HasOnlySmallChanges(ig.Row, igClone.Row);
			}
			return result;
		}

		private static void RemoveDeleted(GeometryCollection igs)
		{
			for (int i = igs.Count - 1; i >= 0; i--)
			{
				// Both Deleted and Detached rows are removed, iterating backwards so RemoveAt does
				// not skip entries.
				if (igs[i].Row.RowState == DataRowState.Deleted ||
					igs[i].Row.RowState == DataRowState.Detached)
				{
					igs.RemoveAt(i);
				}
			}
		}

		/// <summary>
		/// Joins the six parcel key values with '|', or returns an empty string when any column is
		/// missing. Example: values 1, 2, 0, 0, 5 and 12 give "1|2|0|0|5|12".
		/// </summary>
		private string IdParcela(DataRow dataRow) 
		{
			string sIdParcela = string.Empty;
			if (dataRow.Table.Columns.Contains("Provincia") &&
				dataRow.Table.Columns.Contains("Municipio") &&
				dataRow.Table.Columns.Contains("Agregado") &&
				dataRow.Table.Columns.Contains("Zona") &&
				dataRow.Table.Columns.Contains("Poligono") &&
				dataRow.Table.Columns.Contains("Parcela")
			   )
			{
				sIdParcela = string.Format("{0}|{1}|{2}|{3}|{4}|{5}", dataRow["Provincia"],
																	dataRow["Municipio"],
																	dataRow["Agregado"],
																	dataRow["Zona"],
																	dataRow["Poligono"],
																	dataRow["Parcela"]);
			}
			return sIdParcela;
		}
		/// <summary>
		/// Same as IdParcela with the recinto value added as a seventh field, for example
		/// "1|2|0|0|5|12|3".
		/// </summary>
		private string IdRecinto(DataRow dataRow)
		{
			string sIdRecinto = string.Empty;
			if (dataRow.Table.Columns.Contains("Provincia") &&
				dataRow.Table.Columns.Contains("Municipio") &&
				dataRow.Table.Columns.Contains("Agregado") &&
				dataRow.Table.Columns.Contains("Zona") &&
				dataRow.Table.Columns.Contains("Poligono") &&
				dataRow.Table.Columns.Contains("Parcela") &&
				dataRow.Table.Columns.Contains("Recinto")
			   )
			{
				sIdRecinto = string.Format("{0}|{1}|{2}|{3}|{4}|{5}|{6}", dataRow["Provincia"],
																		dataRow["Municipio"],
																		dataRow["Agregado"],
																		dataRow["Zona"],
																		dataRow["Poligono"],
																		dataRow["Parcela"],
																		dataRow["Recinto"]);
			}
			return sIdRecinto;
		}
	}
}
