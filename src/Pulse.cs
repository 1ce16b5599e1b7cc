using UnityEngine;

namespace ItemRecommender
{
    // Gentle scale breath for the newly recommended rim icon — uses unscaledTime so it keeps going while the game is paused.
    public sealed class Pulse : MonoBehaviour
    {
        void Update()
        {
            // The scale swings between 0.88 and 1.12 with a period of 2π/5 ≈ 1.26 s. Z stays 1.
            float s = 1f + 0.12f * Mathf.Sin(Time.unscaledTime * 5f);
            transform.localScale = new Vector3(s, s, 1f);
        }
    }
}
