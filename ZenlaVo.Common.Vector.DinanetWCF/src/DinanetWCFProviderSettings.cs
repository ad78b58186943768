/*
 * Wraps a single Pcf string as the inner settings type of the generic provider settings.
 */
namespace ZenlaVo.Common.Vector.DinanetWCF
{
	/// <remarks/>
    public class DinanetWCFProviderInnerSettings
    {
		/// <remarks/>
        public string Pcf { get; set; }
    }

    public class DinanetWCFProviderSettings : ZenlaVo.Common.Types.Providers.ProviderSettings<DinanetWCFProviderInnerSettings>
    {
    }
}
