/*
 * Holds an empty SetConnection hook, which the commands call with each connection they create.
 */
namespace App.Metadata {
  public class AdoOperationBase {
    public virtual void SetConnection(CacheConnection connection)
    {
    }
  }
}
