/*
 * Enumerates the kinds of value a worksheet cell can carry.
 */
using System;
using M = nsoftware.Sys.Internal.Public;

namespace MelmeTro.ExcelOps.calc
{
	public enum CellKind
	{
		Str, General, Boolean, DateTime, Error, InlineString, Number, SharedString, Unkown
	}
}
