/*
 * Shows a new rank number, activates this object and rewinds the rank-up animation to 0 before
 * playing it.
 */
using UnityEngine;

public sealed class RankUp : MonoBehaviour {
    public TextMesh RankText;
    public AnimationClip RankUpAnimation;

    internal void SetRank(int newRank) {
        RankText.text = newRank + string.Empty;
        gameObject.SetActive(true);
        GetComponent<Animation>()[RankUpAnimation.name].time = 0;
        GetComponent<Animation>().Play(RankUpAnimation.name);
    }
}
