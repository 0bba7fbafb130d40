/*
 * Asset listing popup groups; in the editor, OnValidate renames each group after its groupType
 * value so the two stay in step.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "PopupsLibrary", menuName = "BrineTia/Popups Library", order = 0)]
public class PopupsLibrary : ScriptableObject
{
    public PopupGroup[] popupGroups;

    private void OnValidate()
    {
        for (var i = 0; i < popupGroups.Length; i++)
        {
            popupGroups[i].popupName = popupGroups[i].groupType.ToString();
        }
    }
}
