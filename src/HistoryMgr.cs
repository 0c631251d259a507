using System.Collections.Generic;

/// <summary>
/// Undo steps of the scene editor, newest last; cleared when the editor goes away.
/// </summary>
public static class HistoryMgr
{
    private static List<TextureActionData> actions = new List<TextureActionData>();

    public static void AddAction(TextureActionData action)
    {
        actions.Add(action);
    }

    public static void Undo()
    {
        if (actions.Count == 0)
        {
            return;
        }
        TextureActionData action = actions[actions.Count - 1];
        actions.RemoveAt(actions.Count - 1);
        action.Undo();
    }

    public static void Destroy()
    {
        actions.Clear();
    }
}
