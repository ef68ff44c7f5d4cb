using System;

namespace Brarovo.Common.UI.Controls
{
    /// <summary>
    /// Флаги диалога учётных данных (значения CREDUI_FLAGS Windows).
    /// </summary>
    [Flags]
    public enum CredUiFlags
    {
        No_Persist = 0x2,
        AlwaysShowUi = 0x80,
        ValidateUsername = 0x400,
        GenericCredentials = 0x40000
    }
}
