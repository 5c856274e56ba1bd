/*
 * Empty component: its Start and Update callbacks do nothing.
 */
using UnityEngine;

public class PlayerControll : MonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {
    }
}
