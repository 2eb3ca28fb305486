/*
 * Contract for saving panels: the selected panel, one panel's content, and panel positions, either
 * all of them or one.
 */
namespace Welralin.CommonUi
{
    public interface IPanelSerializer
    {
        void SerializeSelectedPanel();

        void SerializePanel(PanelContent Content);

        void SerializePanelsPosition();

        void SerializePanelPosition(PanelContent Content);
    }
}
