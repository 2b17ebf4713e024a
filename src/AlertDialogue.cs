using UnityEngine;

// MenuController's alert panel; alerts now show as native dialogs (DialogManager), so it holds nothing.
public class AlertDialogue : MonoBehaviour
{
}
