/*
 * Holds a pair of names, a primary one and its renamed counterpart, which are set once in the
 * constructor and exposed read-only; subclasses add further detail.
 */
namespace NStorage
{
    /// <summary>
    /// Абстрактное свойство.
    /// </summary>
    public abstract class Renamed
    {
        protected string primary;
        protected string renamed;

        public Renamed(string primary, string renamed)
        {
            this.primary = primary;
            this.renamed = renamed;
        }

        public string PrimaryValue
        {
            get { return primary; }
        }

        public string RenamedValue
        {
            get { return renamed; }
        }
    }
}
