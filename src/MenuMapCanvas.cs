/*
 * Holds inspector references to one map canvas's texts, buttons, difficulty image and panel
 * groups. MenuMap keeps a full and a demo instance and reads every UI element through the one that
 * matches the build.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class MenuMapCanvas : MonoBehaviour
{
    public TextMeshProUGUI levelNameText;
    public TextMeshProUGUI levelDescriptionText;
    public TextMeshProUGUI difficultyText;
    public TextMeshProUGUI towerNameText;
    public TextMeshProUGUI towerDescriptionText;
    public TextMeshProUGUI upgradeCostText;
    public Button startButton;
    public Button buyButton;
    public Button leftTileButton;
    public Button rightTileButton;
    public Button upDifficultyButton;
    public Button downDifficultyButton;
    public Image difficultyImage;
    public CanvasGroup mapContainerGroup;
    public CanvasGroup marketContainerGroup;
    public CanvasGroup buyContainerGroup;
    public CanvasGroup achievementsGroup;
}
