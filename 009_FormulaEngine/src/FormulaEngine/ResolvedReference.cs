using MelmeTro;

using System;

using Microsoft.VisualBasic;

namespace FormulaEngine {
/**
 * <strong>ResolvedReference</strong> is a wrapper class about a production member.
 */
internal sealed class ResolvedReference {
	/** Reference to the production member type. */
	public  Type    ResolvedType = null;
	/** Reference to the production member name. */
	public  string  ResolvedName = null;
	/** Reference to the production member path. */
	public  string  ResolvedPath  = null;
}
}
