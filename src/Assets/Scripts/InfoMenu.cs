/*
 * Two theme buttons aim the InfoClass screen at one of two list addresses from ThemesUrl and set
 * its breadcrumb prefix, then switch to it through Nav. The fields are assigned before
 * ViewChanged, so InfoClass uses them when its polling fetches the list.
 */
using UnityEngine;
using UnityEngine.UI;
using BestHTTP;
using Newtonsoft.Json;

public class InfoMenu : MonoBehaviour
{
    public GameObject Nav;
    public GameObject InfoClass;
    public string[] ThemesUrl = new string[2];
    public void DatabaseClicked()
    {
        InfoClass.GetComponent<InfoClass>().InfosUrl = ThemesUrl[0];
        InfoClass.GetComponent<InfoClass>().ModeTheme = "資訊導覽 ＞ 文化部影音資料 ＞ ";
        Nav.GetComponent<Nav>().ViewChanged(this.gameObject, InfoClass);
    }

    public void SpecialClicked()
    {
        InfoClass.GetComponent<InfoClass>().InfosUrl = ThemesUrl[1];
        InfoClass.GetComponent<InfoClass>().ModeTheme = "資訊導覽 ＞ 特展內容 ＞ ";
        Nav.GetComponent<Nav>().ViewChanged(this.gameObject, InfoClass);
    }

}
