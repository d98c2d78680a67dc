/*
 * Controls the lifetime of a popup text. It waits 2 seconds, fades the Text alpha to 0 over 2
 * seconds, and destroys the GameObject at 5 seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FadeAndDestroy : MonoBehaviour
{
    private void Start()
    {
        StartCoroutine("WaitTimer");
        Destroy(this.gameObject, 5.0f);
    }

    IEnumerator WaitTimer()
    {
        yield return new WaitForSeconds(2.0f);
        gameObject.GetComponent<Text>().CrossFadeAlpha(0, 2f, false);
    }

    // Update is called once per frame
    void Update()
    {

    }
}
