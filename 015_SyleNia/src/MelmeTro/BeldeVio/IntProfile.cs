/*
 * Holds the fixed metadata fragments for profile operations: a namespace declaration, the action
 * input with its allowed values and default, a wildcard profile attribute input, and a wildcard
 * output describing the resulting profile.
 */
using System.Xml.XPath;
using System.Security.Principal;
using Microsoft.Win32;
using Basic;

namespace MelmeTro.BeldeVio
{
	/// <summary>
	/// RSB profile-related intrinsic operation definitions.
	/// </summary>
	public class IntProfile
	{
		internal static string Prolog = "<ns prefix='profile' name='http://www.melmetro.com/ns?ProfileOps/v1'/>";
		internal static string DefInputs = "<input name=action desc='The action to be performed on the profile.' values='get, update, delete, replace' default='get' req='true'/>";
		internal static string DefProfileInput = "<input name=profile:* desc='The profile attribute to be manipulated.'/>";
		internal static string DefOutputs = "<output name=profile:* desc='The profile as a result of the action.'/>";
	}
}
