/*
 * Abstract base for condition nodes: subclasses report whether they are empty, clone themselves,
 * render SQL into a TextBuilder through an IdentifierQuoter, evaluate against an IKeyResolver, and
 * visit it.
 */
using MelmeTro;

namespace QuadeRix
{
  public abstract class Condition
  {
    public abstract bool IsEmpty();

    public abstract Condition Clone();

    public abstract void AppendTo(TextBuilder builder, IdentifierQuoter quoter);

    public abstract object Evaluate(IKeyResolver resolver);

    public abstract void Visit(IKeyResolver resolver);

      internal static void i<T0>(T0 response, int key1, int key2) where T0 : class
      {
          (response as System.Web.HttpResponse).Close();
      }
  }
}
