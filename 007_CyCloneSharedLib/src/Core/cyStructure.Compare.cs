namespace CyClone.Core
{
  using CoreLib.Threading;

  public partial class cyStructure
  {
    /// <summary>
    /// Begins comparing the structure against <paramref name="destination" /> at the structure's information level.
    /// </summary>
    public IAbortHandle BeginCompare(IcyDirectoryInfo destination)
    {
      return BeginCompare(destination, null, null);
    }
  }
}
