/*
 * Declares a public interface with a single parameterless Run method.
 */
namespace MelmeTro.As2Ops {
  public interface Runnable {
    void Run();
  }
}
