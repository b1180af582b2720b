using System;

namespace FormulaEngine
{
  #region class CloneableBase

  /// <summary>
  ///  <para>Base class for objects that can be cloned.</para>
  /// </summary>
  /// 
  internal abstract class CloneableBase : TextConstants, ICloneable
  {
    #region constructors
    protected CloneableBase()
    {
    }
    #endregion

    #region public methods

    /// <summary>
    ///  <para>Object cloner.</para>
    /// </summary>
    /// 
    public virtual object Clone()
    {
      // This is a shallow copy, so reference fields are shared with the original.
      object b = this.MemberwiseClone();
      return b;
    }

    /// <summary>
    ///  <para>Checks equality.</para>
    /// </summary>
    /// 
    public override bool Equals(Object other)
    {
      // Falls back to object equality, so two instances are equal only when they are the same
      // reference.
      bool b = base.Equals(other);
      return b;
    }

    /// <summary>
    ///  <para>Gives some hash code.</para>
    /// </summary>
    /// 
    public override int GetHashCode()
    {
      int b = base.GetHashCode();
      return b;
    }
    #endregion
  }
  #endregion
}
