/*
 * Two enumerations: one picks a button combination, including none at all, the other an image
 * kind.
 */
namespace ViewModel.Messenger
{
    #region ENUMs

    public enum ButtonsEnum
    {
        Ok,
        OkCancel,
        YesNo,
        NoButton
    }

    public enum ImageEnum
    {
        Error,
        Information,
        Exclamation,
        Question,
        Warning
    }

    #endregion
}
