using ZenlaVo.Common.DinaMap.CommandSupport;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.View
{
	/// <summary>
	/// Comando que no hace nada pero tiene un tipo de comando para poder asignarle iconos.
	/// El icono se muestra pero el comando no hace nada
	/// </summary>
	public class CommandNoOp : CommandBase
	{
		/// <summary>
		/// The command only exists to carry a command type so an icon can be assigned; it never
		/// acts.
		/// </summary>
		public CommandNoOp(ICommandManager commandManager)
			: base(commandManager)
		{
		}
	}
}
