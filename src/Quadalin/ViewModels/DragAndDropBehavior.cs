/*
 * Two named drag-and-drop modes, with explicit values zero and one.
 */
namespace Quadalin.ViewModels
{
    enum DragAndDropBehavior
    {
        CopyOrSwitchToMove = 0,
        MoveOrSwitchToCopy = 1
    }
}
