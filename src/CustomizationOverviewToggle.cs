/*
 * Switches a customization button between an overview icon group and a per-category icon group,
 * each shown or hidden through AnimatedSetActive.
 */
using UnityEngine;


public class CustomizationOverviewToggle : MonoBehaviour {
    [SerializeField]
    AnimatedSetActive buttonActiveSetter;
    [SerializeField]
    AnimatedSetActive overviewIconGroup;
    [SerializeField]
    AnimatedSetActive categoryIconGroup;
    [SerializeField]
    GameObject[] categoryIcons;

    public void SetButtonVisibility(bool isVisible) {
        if (isVisible) {
            buttonActiveSetter.Show();
        } else {
            buttonActiveSetter.Hide();
        }
    }

    /// <summary>
    /// Only the icon at categoryIndex is activated: with three icons, index 1 leaves 0 and 2 off,
    /// and an index outside the array leaves all of them off.
    /// </summary>
    public void SetToIndividualCategory(int categoryIndex) {
        overviewIconGroup.Hide();
        for(int i = 0; i < categoryIcons.Length; i++) {
            categoryIcons[i].SetActive(categoryIndex == i);
        }
        categoryIconGroup.Show();
    }

    public void SetToOverview() {
        categoryIconGroup.Hide();
        overviewIconGroup.Show();
    }
}
