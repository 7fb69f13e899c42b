using System;

namespace AlveNia.Mobile.ViewModel
{
    /// <summary>
    /// Flags used in Entity Editors
    /// </summary>
    public class EntityEditorFlags
    {
    }

}
