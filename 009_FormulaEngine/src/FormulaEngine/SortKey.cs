/*
 * Holds an integer that is either absolute or relative to an origin, with a shared Unset sentinel.
 * ResolveValue turns a key into a position, Earlier picks the smaller of two keys after adding an
 * offset to relative ones, and Matches tests whether two keys are both set. Unset is compared by
 * reference throughout.
 */
using System;
using MelmeTro.ExcelOps.calc;

namespace FormulaEngine
{
    sealed class SortKey : ICloneable
    {
        public SortKey(Int32 value, Boolean relative)
        {
            this.value = value;
            this.relative = relative;
        }

        public Int32 GetValue()
        {
            return this.value;
        }

        public void SetValue(Int32 value)
        {
            this.value = value;
        }

        /// <summary>
        /// Absolute keys ignore origin; a relative key with value -2 and origin 10 resolves to 8.
        /// </summary>
        public Int32 ResolveValue(Int32 origin)
        {
            if (!this.IsRelative())
            {
                return this.value;
            }

            return origin + this.value;
        }

        public Boolean IsRelative()
        {
            return relative;
        }

        public void SetRelative(Boolean relative)
        {
            this.relative = relative;
        }

        /// <summary>
        /// If either key is the Unset sentinel, or second is null, first is returned unchanged.
        /// Example: first absolute 5, second relative 3, offset 2 gives 5 against 5; with
        /// preferRelative true second is returned, otherwise first.
        /// </summary>
        public static SortKey Earlier(SortKey first, SortKey second, Int32 offset, Boolean preferRelative)
        {
            if (first == Unset || second == Unset)
            {
                return first;
            }

            if (second == null)
            {
                return first;
            }

            Int32 firstValue = first.GetValue();

            if (first.IsRelative())
            {
                firstValue += offset;
            }

            Int32 secondValue = second.GetValue();

            if (second.IsRelative())
            {
                secondValue += offset;
            }

            if (firstValue > secondValue)
            {
                return second;
            }

            if (firstValue == secondValue) {
                if (!preferRelative)
                {
                    return first.IsRelative() ? second : first;
                }
            else
                {
                    return first.IsRelative() ? first : second;
                }
            }

            return first;
        }

        /// <summary>
        /// Values are never compared: any two set keys match. An Unset key matches only another
        /// reference to Unset.
        /// </summary>
        public static Boolean Matches(SortKey first, SortKey second)
        {
            if (first != Unset && second != Unset)
            {
                return true;
            }

            return first == second;
        }

        /// <summary>
        /// A new SortKey(-1, false), or a Clone of Unset, is a different reference and so is not
        /// treated as unset.
        /// </summary>
        public static SortKey Unset = new SortKey(-1, false);
        Int32 value;
        Boolean relative;

        public object Clone()
        {
            return new SortKey(this.value, this.relative);
        }
    }
}
