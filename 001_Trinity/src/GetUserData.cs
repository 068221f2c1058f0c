/*
 * Fills the attached text field with the user's handle at Start, and later with the name from any
 * "SetLoginInfo" message.
 */
using UnityEngine;
using QuavaVoAPIModels;

public class GetUserData : MonoBehaviour
{
    void Start()
    {
        UserRecord user = null;
        Messenger<UserRecord>.BroadcastToAllListeners("EndAPI:GetUserInfo", ref user);
        if (null != user)
        {
            SetText(user.Handle);
        }
    }

    void SetText(string Text)
    {
        // This is lame. Not sure if there is a better, uniform way to set text
        UITextField textField = GetComponent<UITextField>();
        // Objects without a text field are left unchanged.
        if (null != textField)
        {
            textField.Text = Text;
        }
    }

    void OnEnable()
    {
        Messenger<string, string, string>.AddListener(gameObject, "SetLoginInfo", OnSetLoginInfo);
    }

    void OnDisable()
    {
        Messenger<string, string, string>.RemoveListener(gameObject, "SetLoginInfo", OnSetLoginInfo);
    }

    void OnSetLoginInfo(ref string ID, ref string Token, ref string Name)
    {
        // An empty name is ignored, so the existing text is kept.
        if (Name.Length > 0)
        {
            SetText(Name);
        }
    }
}
