/*
 * Gathers file names from fired items into Files, skipping the name held in Excluded. A name is
 * split at the returned dot position, and only those whose suffix passes the .rsd test are stored,
 * keyed by the part before it.
 */
using System;
using System.Collections;
using System.Web;

using MelmeTro;

namespace shared30f
{
  internal sealed class RsdFileCollector : RSBCallback
  {
    public Gv Files = new Gv();
    public string Excluded = "";

    public void FireItem(RSBItem item)
    {
      object chi = (item as AA).yy();
      
      object fN = (chi as PQ).M("file:name");
      if (vm.I<string, string>(fN as string, Excluded, 174, 199))
        return;

      // An idx of -1 skips the name.
      int idx = Xs.j<string>(fN as String, '.', 'ϣ', 'κ');
      if (idx != -1 && vm.I<string, string>(Inv.t<string>(mK.yx(fN as String, idx), 800, 801), ".rsd", 13, 100))
      {
        IComparable newKey = WG.Pj(mK.z(fN as String, 0, idx));
        if (!uX.M<object, Hashtable>(Files, newKey as String, 'Ƒ', 'Ǖ'))
          Files.w(newKey as String, (string)fN);
      }
    }
  }
}
