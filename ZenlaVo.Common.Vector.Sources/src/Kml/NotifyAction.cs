/*
 * Lists the begin, progress and end stages that a notification can report.
 */
namespace ZenlaVo.Common.Vector.Sources.Kml
{		
	public enum NotifyAction
	{
		Begin,
	    Progress,
		End
	}
}
