using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace MelmeTro.core
{
  /// <summary>
  /// Property grid with Show All and Show Required buttons; Show Required adds the filter attribute
  /// to BrowsableAttributes so only properties carrying it are listed.
  /// </summary>
  internal class MyPropertyGrid : PropertyGrid
  {
    private ToolStripButton showRequiredButton = null;
    private ToolStripButton showAllButton = null;
    private Attribute _myAttribute = null;
    private bool refreshing = false;

    public MyPropertyGrid() : this(null) {}

    public MyPropertyGrid(Attribute filterAttribute)
      : base()
    {
      foreach (Control c in Controls)
      {
        // iterate to the toolstrip
        if (c is ToolStrip)
        {
          // The PropertyGrid's default Toolstrip
          ToolStrip toolstrip = c as ToolStrip;

          // OK, time to customise our own ToolStripButtons
          ToolStripSeparator separator = new ToolStripSeparator();
          // Each Insert at index 0 pushes earlier items right, so the final order is Show
          // Required, Show All, separator, then the grid's own buttons.
          toolstrip.Items.Insert(0, separator);

          // Create the custom ToolStripButton
          showAllButton = new ToolStripButton();
          showAllButton.Text = "Show All";
          showAllButton.ToolTipText = "Show All";
          showAllButton.CheckOnClick = false;
          showAllButton.Checked = true;

          // The resource names must match the embedded resource names exactly;
          // GetManifestResourceStream returns null for an unknown name and the Bitmap constructor
          // then throws.
          showAllButton.Image = new System.Drawing.Bitmap(this.GetType().Assembly.GetManifestResourceStream("ShowAllButton.png"));
          showAllButton.Click += new System.EventHandler(this.ToolStripButton_Click);

          // Create the custom ToolStripButton
          showRequiredButton = new ToolStripButton();
          showRequiredButton.Text = "Show Required";
          showRequiredButton.ToolTipText = "Show Required";
          showRequiredButton.CheckOnClick = false;
          showRequiredButton.Checked = false;

          showRequiredButton.Image = new System.Drawing.Bitmap(this.GetType().Assembly.GetManifestResourceStream("ShowRequiredButton.png"));
          showRequiredButton.Click += new System.EventHandler(this.ToolStripButton_Click);

          // and insert them into the ToolStrip where required - we just insert them at
          // the beginning of the PropertyGrid's developer-specified toolstrip.
          toolstrip.Items.Insert(0, showAllButton);
          toolstrip.Items.Insert(0, showRequiredButton);

          // The filter attribute is set only when a ToolStrip is found; without one it stays null
          // and the buttons are never created.
          if (filterAttribute != null)
          {
            this._myAttribute = filterAttribute;
          }

          this.RefreshBrowsableAttributes();
        }
      }
    }


    private void ToolStripButton_Click(object sender, System.EventArgs e)
    {
      if (sender is ToolStripButton)
      {
        ToolStripButton clickedButton = (sender as ToolStripButton);
        // CheckOnClick is off, so the clicked button is checked here and the other button is set
        // to the opposite state, keeping exactly one checked.
        clickedButton.Checked = true;

        if (clickedButton.Equals(showRequiredButton))
        {
          showAllButton.Checked = !showRequiredButton.Checked;
        }
        else
        {
          showRequiredButton.Checked = !showAllButton.Checked;
        }
      }

      this.RefreshBrowsableAttributes();
    }

    /// <summary>
    /// Forces the PropertyGrid to refresh the currently selected objects, resetting the
    /// BrowsableAttributes collection.
    /// </summary>
    private void RefreshBrowsableAttributes()
    {
      // Does nothing until the buttons exist and a filter attribute is set.
      if ((showRequiredButton != null)
        && (this._myAttribute != null))
      {
        // if the "showRequired" button has been pressed, and the currently selected object(s) is/are
        // NOT attributed with our custom Attribute, we want to add the Attribute to the
        // BrowsableAttributes collection
        if (showRequiredButton.Checked &&
          ! this.BrowsableAttributes.Matches(this._myAttribute))
        {
          this.AddFilterAttribute(this._myAttribute);
        }
        // Converse of the above - if the "showAll" button has been pressed, and the currently selected
        // object(s) IS/ARE attributed with our custom Attribute, we want to remove the Attribute from
        // the BrowsableAttributes collection
        else if (!showRequiredButton.Checked &&
          this.BrowsableAttributes.Matches(this._myAttribute))
        {
          this.RemoveFilterAttribute(this._myAttribute);
        }

        // Mono's grid keeps showing the old rows until it is refreshed, which selects the same
        // objects again; that is no change of selection.
        this.refreshing = true;
        this.Refresh();
        this.refreshing = false;
      }
    }

    public Attribute FilterAttribute
    {
      set
      {
        // The old attribute is removed before replacing it so it does not keep filtering the grid.
        this.RemoveFilterAttribute(this._myAttribute);
        this._myAttribute = value;
        this.RefreshBrowsableAttributes();
      }
      get
      {
        return this._myAttribute;
      }
    }

    private void AddFilterAttribute(Attribute attribute)
    {
      if (attribute == null)
      {
        return;
      }

      // Copies the existing attributes and appends one, e.g. 2 attributes become 3, because
      // AttributeCollection cannot be changed in place.
      Attribute[] attributes = new Attribute[this.BrowsableAttributes.Count + 1];
      this.BrowsableAttributes.CopyTo(attributes, 0);
      attributes[this.BrowsableAttributes.Count] = attribute;

      this.BrowsableAttributes = new AttributeCollection(attributes);
    }

    private void RemoveFilterAttribute(Attribute attribute)
    {
      if (attribute == null)
      {
        return;
      }

      // loop through all the Attributes in the current BrowsableAttributes collection
      List<Attribute> newAttributes = new List<Attribute>();
      foreach (Attribute attrib in this.BrowsableAttributes)
      {
        // check to see if the current Attribute is of the type of the specified attribute
        // to remove
        if (! attrib.GetType().Equals(attribute.GetType()))
        {
          // it isn't, so keep it
          newAttributes.Add(attrib);
        }
      }

      // reset the BrowsableAttributes propety to the new collection
      this.BrowsableAttributes = new AttributeCollection(newAttributes.ToArray());
    }

    protected override void OnSelectedObjectsChanged(System.EventArgs e)
    {
      base.OnSelectedObjectsChanged(e);

      // Mono's grid clears and refills its toolbar when the selection changes, dropping the
      // buttons the constructor added: they are put back in front.
      foreach (Control c in Controls)
        if (c is ToolStrip && showAllButton != null && !((ToolStrip) c).Items.Contains(showAllButton))
        {
          ((ToolStrip) c).Items.Insert(0, new ToolStripSeparator());
          ((ToolStrip) c).Items.Insert(0, showAllButton);
          ((ToolStrip) c).Items.Insert(0, showRequiredButton);
        }
      if (this.refreshing)
        return;

      // Changing the selection drops the filter, then reapplies it if Show Required is checked.
      this.RemoveFilterAttribute(this._myAttribute);
      this.RefreshBrowsableAttributes();
    }
  }
}
