/*
 * Holds a LyrId together with the alias and configured flag that DataAliasManager returns for it,
 * both fetched once in the constructor and kept read-only afterwards. ToString passes the alias
 * through Translator.T for display, while Equals and GetHashCode use only LyrId, so two wrappers
 * with the same id match even if their aliases differ.
 */
namespace Bratetia.DataModel
{
    public class AliasWrapper
    {
        private readonly string alias;
        public string Alias
        {
            get { return alias; }
        }

        private readonly long lyrId;
        public long LyrId
        {
            get { return lyrId; }
        }

        private readonly bool isConfigured;
        public bool IsConfigured
        {
            get { return isConfigured; }
        }

        public AliasWrapper(long lyrId)
        {
            this.lyrId = lyrId;
            this.alias = Bratetia.AliasManager.DataAliasManager.GetAlias(lyrId);
            this.isConfigured = Bratetia.AliasManager.DataAliasManager.IsConfig(this.lyrId);
        }

        public override string ToString()
        {
            return Bratetia.Globalization.Translator.T(this.Alias);
        }

        public override bool Equals(object obj)
        {
            // The as cast yields null for a null argument or any other type, so both of those
            // compare unequal.
            AliasWrapper alias =obj as AliasWrapper;
            return alias != null && alias.LyrId == this.LyrId;
        }

        /// <summary>
        /// Hashes LyrId, the same field that Equals compares.
        /// </summary>
        public override int GetHashCode()
        {
            return this.LyrId.GetHashCode();
        }
    }
}
