/*
 * Draws player health as heart images, refreshed at start and on each health change event.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class HealthUIController : MonoBehaviour
{
    [SerializeField] private TestPlayerHealth2D playerHealth;
    [SerializeField] private List<Image> hearts;
    [SerializeField] private Sprite fullHeart;
    [SerializeField] private Sprite emptyHeart;

    private void Start()
    {
        playerHealth.OnHealthChanged += UpdateHearts;
        UpdateHearts();
    }

    private void UpdateHearts()
    {
        for (int i = 0; i < hearts.Count; i++)
        {
            // With health 2, hearts 0 and 1 show full and the rest empty.
            hearts[i].sprite = i < playerHealth.CurrentHealth ? fullHeart : emptyHeart;
        }
    }
}
