/*
 * Keeps every registered tab panel controller and routes content to the first one whose Id equals
 * the given panel id. If no controller matches, the call does nothing. Registration does not check
 * for duplicates.
 */
using System.Collections.Generic;
using Sitana.Framework.Cs;
using Welralin.CommonUi.Controllers.Content;

namespace Welralin.CommonUi
{
    public class PanelsManager : Singleton<PanelsManager>
    {
        List<TabbedPanelController> _panels = new List<TabbedPanelController>();

        public void Register(TabbedPanelController panel)
        {
            _panels.Add(panel);
        }

        public void AddContent(string panelId, PanelContent content, bool select = true)
        {
            foreach(TabbedPanelController panel in _panels)
                if (panel.Id == panelId)
                {
                    panel.AddContent(content, select);
                    return;
                }
        }

        public void SwitchOrAddContent(string panelId, PanelContent content)
        {
            foreach (TabbedPanelController panel in _panels)
                if (panel.Id == panelId)
                {
                    panel.SwitchOrAddContent(content);
                    return;
                }
        }
    }
}
