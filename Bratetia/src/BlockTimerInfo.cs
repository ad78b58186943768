/*
 * Mutable record of a label, accumulated time spent and call count, starting empty and zero.
 */
namespace Bratetia
{
	public class BlockTimerInfo
	{
		string	label="";
		public string	Label
		{
			get	{return label;}
			set	{label = value;}
		}
	
		double	timeSpent=0;
		public double TimeSpent
		{
			get	{return timeSpent;}
			set	{timeSpent = value;}
		}

		int		timesCalled=0;
		public int TimesCalled
		{
			get	{return timesCalled;}
			set	{timesCalled = value;}
		}
	}
}
