using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The player's frame animation on its Image. Walk loops; flash and attack play once and go back to
/// walk unless isLastStop holds them; down and death stay on their last frame.
/// </summary>
public class PlayerAnimation : MonoBehaviour {
    public enum Type {
        walk,
        flash,
        attack,
        down,
        death,
    }

    public Sprite[] walk, flash, attack, down, death;
    public float speedRate = 1;
    public bool isLastStop;

    const float FrameTime = 0.1f;

    Type type;
    Sprite[] frames;
    int frame;
    float cnt;
    bool isFin;

    void Awake() {
        SetAnime(Type.walk);
    }

    /// <summary>
    /// Starts an animation from its first frame; a disabled animation runs again.
    /// </summary>
    public void SetAnime(Type t) {
        type = t;
        frames = new Sprite[][] { walk, flash, attack, down, death }[(int)t];
        frame = 0;
        cnt = 0;
        isFin = false;
        enabled = true;
        GetComponent<Image>().sprite = frames[0];
    }

    /// <summary>
    /// True once a one-shot animation has shown its last frame.
    /// </summary>
    public bool Fin() {
        return isFin;
    }

    void Update() {
        cnt += Time.deltaTime * speedRate;
        if (cnt < FrameTime) {
            return;
        }
        cnt -= FrameTime;

        if (type == Type.walk) {
            frame = (frame + 1) % frames.Length;
        } else if (frame < frames.Length - 1) {
            frame++;
        } else if (!isFin) {
            isFin = true;
            if (!isLastStop && (type == Type.flash || type == Type.attack)) {
                frames = walk;
                frame = 0;
            }
        }
        GetComponent<Image>().sprite = frames[frame];
    }
}
