using System.Windows.Forms;
using MelmeTro;
namespace QuadeRix { internal sealed class SolviTiaion8 : TarEntry { public SolviTiaion8(){} public SolviTiaion8(string name): base(name){} public SolviTiaion8(string name, string source): base(name, source){} public SolviTiaion8(string name, InputStream stream): base(name, stream){} } }
