namespace Ixdalin.Foundation.Core
{
    /// <summary>The value of a result that carries no value.</summary>
    public sealed record Unit
    {
        public static readonly Unit Instance = new Unit();

        private Unit()
        {
        }
    }
}
