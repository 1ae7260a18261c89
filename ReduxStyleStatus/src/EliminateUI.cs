/*
 * Forwards show and hide requests to the elimination info page and the result page, supplying the
 * localized title for the info page.
 */
using UnityEngine;

public class EliminateUI : MonoBehaviour
{
    public EliminatePlayerInfo infoPage;
    public CircleMatchResultControl resultPage;
    public bool isHide;
    private void Start()
    {

    }
    private void Update()
    {

    }

    public void ShowInfoPage()
    {
        infoPage.Show(I18N.manager.GetText("EliMatch"));
    }

    public void HideInfoPage()
    {
        // Once isHide is set, later calls do nothing until it is cleared elsewhere.
        if (!isHide)
        {
            infoPage.Hide();
            isHide = true;
        }
    }

    public void ShowResultPage()
    {
        resultPage.Show();
    }
    public void UpdateResult(){
        resultPage.ShowResultList();
    }
}
