namespace Internals {
  internal partial class SpatialIndexInfo {
    /// <summary>The operation kind named in the catalogue; None when it names none known.</summary>
    private static OperationKind ParseKind(string name) {
      OperationKind kind;
      return System.Enum.TryParse(name, true, out kind) ? kind : OperationKind.None;
    }
  }
}
