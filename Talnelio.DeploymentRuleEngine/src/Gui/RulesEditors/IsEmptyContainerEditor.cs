/*
 * Rule editor for the empty-container condition. It renders the condition as plain text or as a
 * LinkLabel whose link covers the "is" or "is not" word. Clicking that link on a label from
 * GetEventLabel opens a two-choice dialog that writes the chosen value back to the rule part
 * inside a BeginEdit/EndEdit pair.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Talnelio.Common.RuleEngine.Gui;
using Talnelio.DeploymentRuleEngine.Conditions;

namespace Talnelio.DeploymentRuleEngine.Gui.RulesEditors
{
  public class IsEmptyContainerEditor : IRuleEditor
  {
    private readonly IsEmptyContainer _rulePart;

    public IsEmptyContainerEditor(IsEmptyContainer rulePart)
    {
      _rulePart = rulePart;
    }

    public LinkLabel GetEventLabel(bool isFirst)
    {
      var label = GetLabel(isFirst);
      label.LinkClicked += ll_LinkClicked;
      return label;
    }

    public LinkLabel GetLabel(bool isFirst)
    {
      var sb = new System.Text.StringBuilder();
      LinkLabel label = new LinkLabel();
      int linkStart;
      if (isFirst)
      {
        sb.Append("If container {0} empty ");
        // 13 and 16 are the lengths of "If container " and "  and container ", so the link starts
        // exactly at the {0} placeholder and spans state.Length, which is 2 or 6 characters.
        linkStart = 13;
      }
      else
      {
        sb.Append("  and container {0} empty ");
        linkStart = 16;
      }

      string state;
      if (_rulePart.EmptyContainer)
        state = "is";
      else
        state = "is not";

      label.Links.Add(linkStart, state.Length, "EmptyContainer");
      label.Text = String.Format(sb.ToString(), state);
      label.AutoSize = true;

      return label;
    }

    public string GetText(bool isFirst)
    {
      string state;
      if (_rulePart.EmptyContainer)
        state = "is";
      else
        state = "not";

      if (isFirst)
        return string.Format("If container {0} empty", state);
      else
        return string.Format("  and If container {0} empty", state);
    }

    public LinkLabel GetGeneralLabel()
    {
      return new LinkLabel
               {
                 Links =
                   {
                     {10, 18, "emptyContainer"}
                   },
                 Text = "Container is/is not empty",
                 AutoSize = true
               };
    }
    public string GetGeneralText()
    {
      return "Container is/is not empty";
    }

    private void ll_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      _rulePart.BeginEdit();
      try
      {
        // Index 1 stands for empty, so the dialog opens on the current value; choice 0 (has items)
        // sets EmptyContainer to false and choice 1 sets it to true.
        using (var cs = new ChoiceSelector(new List<string>
                                             {
                                               "Container has items",
                                               "Container Does not have items"
                                             }, (_rulePart.EmptyContainer) ? 1 : 0))
        {
          var res = cs.ShowDialog();
          if (res == DialogResult.OK)
          {
            if (cs.ChoiceSelectedNumber == 0)
              _rulePart.EmptyContainer = false;
            else
              _rulePart.EmptyContainer = true;

            _rulePart.EndEdit();
          }
        }
      }
      finally
      {
        // Runs on every exit: after EndEdit, when the dialog is cancelled, or when it throws.
        _rulePart.CancelEdit();
      }
    }
  }
}
