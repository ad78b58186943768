/*
 * Wraps an entity being edited with its layer, a modified flag and a slightly enlarged bounding
 * box used for point hit tests.
 */
using System;

using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.Edit {
	public class EditEntity {
		public VectorLayer Layer { get; private set; }
		public IGeometryEntity Entity { get; private set; }
		public DoubleBox Box { get; private set; }
		public Boolean Modified { get; private set; }

		public EditEntity(VectorLayer layer, IGeometryEntity entity) {
			Layer = layer;
			Entity = entity;
			StoreBox();
		}

		public void SetModified() {
			this.Modified = true;
			StoreBox();
		}

		/// <summary>
		/// Called again on every modification, so the box follows the edited shape, widened with
		/// Inflate(1, 1).
		/// </summary>
		private void StoreBox() {
			this.Box = Entity.Shape.Box;
			this.Box.Inflate(1, 1);
		}
	}
}
