/*
 * Declares a fixed set of integer codes as const fields, which C# inlines wherever they are used,
 * so code that reads them must be recompiled to see a changed value.
 */
using System.Diagnostics.CodeAnalysis;
using System.Security;
using System.Xml.Schema;
using System.Resources;
using System.Windows.Forms;
using System.Web;
using System.Management;
using System.Net.Sockets;
using EltaFen;
namespace EltaFen {
  #pragma warning disable
  /// <summary>
  /// Holds no instance state; every member is a const read through the type name, so no instance is
  /// needed.
  /// </summary>
  internal sealed class EndpointCodes {
    /// <summary>
    /// Each value matches its name suffix; this first run spans 100 to 106, and 107 to 110 have no
    /// constant.
    /// </summary>
    internal const int Code100 = 100;
    internal const int Code101 = 101;
    internal const int Code102 = 102;
    internal const int Code103 = 103;
    internal const int Code104 = 104;
    internal const int Code105 = 105;
    internal const int Code106 = 106;
    internal const int Code111 = 111;
    internal const int Code112 = 112;
    internal const int Code113 = 113;
    internal const int Code114 = 114;
    internal const int Code115 = 115;
    internal const int Code116 = 116;
    internal const int Code117 = 117;
    internal const int Code118 = 118;
    internal const int Code119 = 119;
    internal const int Code120 = 120;
    internal const int Code121 = 121;
    internal const int Code122 = 122;
    /// <summary>
    /// 123 is skipped; this run continues to 135.
    /// </summary>
    internal const int Code124 = 124;
    internal const int Code125 = 125;
    internal const int Code126 = 126;
    internal const int Code127 = 127;
    internal const int Code128 = 128;
    internal const int Code129 = 129;
    internal const int Code130 = 130;
    internal const int Code131 = 131;
    internal const int Code132 = 132;
    internal const int Code133 = 133;
    internal const int Code134 = 134;
    internal const int Code135 = 135;
    /// <summary>
    /// After a gap from 136 to 149, a run covers 150 to 156.
    /// </summary>
    internal const int Code150 = 150;
    internal const int Code151 = 151;
    internal const int Code152 = 152;
    internal const int Code153 = 153;
    internal const int Code154 = 154;
    internal const int Code155 = 155;
    internal const int Code156 = 156;
    /// <summary>
    /// 199 stands alone, with nothing from 157 to 198.
    /// </summary>
    internal const int Code199 = 199;
    public EndpointCodes() {
    }
  }
}
