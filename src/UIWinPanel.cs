/*
 * Animates the win panel: stars the player scored bounce in one by one, and a full set of three
 * triggers a gold-star wobble. Start fades the panel in and starts EndAnimation; ShowGoldStars is
 * also called from UIManager when an extra star completes the set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine.UI;

public class UIWinPanel : MonoBehaviour
{
	public GameObject buttonExtraStar;
	public GameObject buttonRetry;
	public GameObject buttonNext;
	public GameObject wheelOfFortune;
	public GameObject[] finishLevelStuff;
	public Text textLevel;
	public Text textCoins;
	public GameObject[] stars;
    void OnEnable()
    {
        textCoins.text = ObscuredPrefs.GetInt("coins") + "";
    
    }

    void Start ()
	{
        StartCoroutine("EndAnimation");
		textLevel.text = UIManager.PlaceToString();
		// Sets every Text and Image fully transparent, then fades them to opaque over 0.1 s.
		UIManager.FadeGO(gameObject, 0, 0);
		UIManager.FadeGO(gameObject, 1, .1f);
	}

	public void Show3StarStuff()
	{
	}

	/// <summary>
	/// Reads currentScore on each pass; each star starts offset by a random integer x in [-200,
	/// 200) and y in [50, 150), bounces home over 0.3 s, sounds at 0.15 s, and the next follows
	/// 0.15 s later. The third star (index 2) also fires ShowGoldStars.
	/// </summary>
	IEnumerator EndAnimation()
	{
		for (int i = 0; i < ObscuredPrefs.GetInt("currentScore"); i++)
		{
			Vector3 startPosition = stars[i].transform.position;
			stars[i].SetActive(true);
			stars[i].transform.position += new Vector3(UnityEngine.Random.Range(-200, 200), UnityEngine.Random.Range(50, 150), 0);
			LeanTween.scale(stars[i],Vector3.one, .3f);
			LeanTween.move(stars[i],startPosition, .3f).setEaseOutBounce();
			int starIndex = i;
            LeanTween.delayedCall(stars[i], .15f, () =>
            {
                GlobalManager.sfx.PlaySound("starArrived");

                if (starIndex == 2)
				{
                        ShowGoldStars();
				}
			});
			yield return new WaitForSeconds(0.15f);
		}
	}

	public void ShowGoldStars()
	{
		GlobalManager.sfx.PlaySound("goldStar");
		
		for(int i = 0; i<stars.Length; i++)
		{
			// Fixed at 2, so Mathf.Pow(-1, 2) is 1 and every star turns the same way: +15°, −10°,
			// +5°, then back, 0.19 s in total.
			int starIndex = 2;
			stars[i].SetActive(false);
			GameObject gStar = stars[i];
			gStar.SetActive(true);

			float defRot = gStar.transform.eulerAngles.z;

			LeanTween.rotateZ(gStar, defRot + 15f*Mathf.Pow(-1,starIndex), .01f).setEaseInOutQuad().setOnComplete(() =>
			 {
			   LeanTween.rotateZ(gStar, defRot - 10f*Mathf.Pow(-1, starIndex), .08f).setEaseInOutQuad().setOnComplete(() =>
			   {
				 LeanTween.rotateZ(gStar, defRot + 5f*Mathf.Pow(-1, starIndex), .06f).setEaseInOutQuad().setOnComplete(() =>
				 {
				   LeanTween.rotateZ(gStar, defRot, .04f).setEaseInOutQuad();
				 });
				});
			 });
		}
	}

	/// <summary>
	/// Declining the wheel swaps it for the Next and Retry buttons.
	/// </summary>
	public void OnWheelNoThanks()
	{
		wheelOfFortune.SetActive(false);
		buttonNext.SetActive(true);
		buttonRetry.SetActive(true);
	}
}
