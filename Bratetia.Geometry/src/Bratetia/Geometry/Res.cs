/*
 * Spanish progress and error texts kept as compile-time constants; the two error texts are
 * composite format strings that need their arguments filled in.
 */
namespace Bratetia.Geometry
{
	/// <summary>
	/// Mensajes de progreso y de error del agrupamiento de vértices (ClusterVertexSigpac).
	/// </summary>
	internal static class Res
	{
		internal const string msgPreparing = "Preparando los datos";
		internal const string msgClusterVertexes = "Agrupando vértices";
		internal const string msgSnappingToVertexes = "Ajustando a los vértices";
		internal const string msgFinalize = "Finalizando";
		/// <summary>
		/// {0} takes the number of recinto lists and {1} the number of parcelas; this text and the
		/// next each need two arguments for string.Format.
		/// </summary>
		internal const string msgErrThereAreParcelasWhichHasNoRecintosAsigned = "Hay parcelas sin recintos asignados: {0} listas de recintos para {1} parcelas";
		internal const string msgErrNotEqualsRecintosArrayAndRecintosList = "El número de recintos ({0}) no coincide con el de los recintos asignados a las parcelas ({1})";
	}
}
