namespace CyneRa.Legacy
{
    //used in ui messaging, which there is a lot of. when adding a new type, add a new x_ pair in the switch statement of the function OnClick in UIHandler.cs
    public enum PopupType{ message, warning, delete, get_design = 4, upload_image, enter_email, clear_doodles, printslot, credits}
}
