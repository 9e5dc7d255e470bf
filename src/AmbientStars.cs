/*
 * Places a ring of star objects on a sphere of radius 750 around this object, with the count
 * growing from none at turn 1 to maxStarCnt at maxTurn. Each star's position is seeded by its list
 * index, so a given index always lands in the same spot. Lowering the count removes stars from the
 * end and raising it appends new ones.
 */
using System.Collections.Generic;
using UnityEngine;

public class AmbientStars : MonoBehaviour
{
    /// <summary>
    /// Looked up the first time SetStars runs.
    /// </summary>
    StaticAssets staticAssets;
    int maxStarCnt = 100;
    List<GameObject> stars = new List<GameObject>();
    public void SetStars(int currentTurn, int maxTurn)
    {
        if(staticAssets == null)
        {
            staticAssets = GameObject.FindObjectOfType<StaticAssets>();
        }


        float normalizedStarCnt = 1;
        if (currentTurn >= 0 && maxTurn > 1)
        {
            // Turn 1 or below gives zero stars and turn maxTurn gives the full count. With maxTurn
            // 11, turn 6 gives 5/10, so 50 stars. Negative turns or a maxTurn below 2 keep the
            // full sky.
            normalizedStarCnt = (Mathf.Max(currentTurn, 1)-1f) / (maxTurn-1f);
        }
        int wantedStarCnt = Mathf.RoundToInt(normalizedStarCnt * maxStarCnt);

        // Trimming from the end keeps each remaining star at the index its position was seeded
        // from.
        while (wantedStarCnt < stars.Count)
        {
            GameObject.Destroy(stars[stars.Count - 1]);
            stars.RemoveAt(stars.Count - 1);
        }

        while (wantedStarCnt > stars.Count)
        {
            GameObject newStar = GameObject.Instantiate(staticAssets.ambientStarsSinglePrefab);
            newStar.transform.parent = transform;
            // stars.Count is read before the Add, so the new star's seed equals its final index.
            newStar.transform.localPosition = GetStarPosition(stars.Count);
            stars.Add(newStar);
        }
    }

    Vector3 GetStarPosition(int idx)
    {
        // Saving and restoring Random.state stops the reseed by idx from changing the sequence
        // other code draws from UnityEngine.Random.
        Random.State currentState = Random.state;
        Random.InitState(idx);
        Vector3 result = Random.onUnitSphere;

        Random.state = currentState;
        return result * 750f;
    }
}
