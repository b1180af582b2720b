/*
 * Makes NowFormatter available under the DateFormatter name, adding only a parameterless
 * constructor.
 */
using System.Windows.Forms;
using System.Timers;
using System.Security.Permissions;
using Microsoft.Win32;
using System.Security.Cryptography;

namespace MelmeTro.Formatters
{
    public class DateFormatter : NowFormatter { public DateFormatter() { }}
}
