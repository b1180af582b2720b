/*
 * Holds the namespace declaration and the input and output descriptors for profile operations as
 * static strings, with an empty constructor.
 */
using MelmeTro;

using BeldeVioClass = MelmeTro.BeldeVio;

namespace MelmeTro.BeldeVio
{
	/// <summary>
	/// Summary description for IntProfile.
	/// </summary>
	public class IntProfile
	{
		public IntProfile()
		{
		}
		
		internal static string NS = "<ns prefix='profile' name='http://www.syndication.example/ns?ProfileOps/v1'/>";
		/// <summary>
		/// The action is required, defaults to get and accepts get, update, delete or replace.
		/// </summary>
		internal static string ACTION = "<input name=action desc='The action to be performed on the profile.' values='get, update, delete, replace' default='get' req='true'/>";
		internal static string PROF = "<input name=profile:* desc='The profile attribute to be manipulated.'/>";
		internal static string PROFRESULT = "<output name=profile:* desc='The profile as a result of the action.'/>";

	}
}
