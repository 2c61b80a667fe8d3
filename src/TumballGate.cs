/*
 * Detects when either tumbleweed ball passes through this gate, reports it to the scene, and
 * colours the gate's two indicator lights. A pass is recognised by the side of the gate's local z
 * axis. The side a ball is on when it enters the trigger is stored, and once the ball is seen on
 * the other side (while inside or on leaving), OnGateEntered is called with true for the player's
 * ball and false for the opponent's.
 */
using UnityEngine;

public class TumballGate : MonoBehaviour 
{
    public InfiniteTumballSceneBehavior scene;

    bool playerInBounds;
    float playerEntryDirection;
    bool opponentInBounds;
    float opponentEntryDirection;


    public Color PlayerIndicatorColor;
    public Color OpponentIndicatorColor;

    Color sourcePlayerColor;
    Color sourceOpponentColor;
    [Range(0, 1)]
    public float IndicatorGlowWhite;

    public MeshRenderer PlayerIndicator;
    public MeshRenderer PlayerIndicatorGlowCard;
    public MeshRenderer OpponentIndicator;
    public MeshRenderer OpponentIndicatorGlowCard;

    MaterialPropertyBlock playerIndicatorBlock;
    MaterialPropertyBlock playerGlowCardBlock;
    MaterialPropertyBlock opponentIndicatorBlock;
    MaterialPropertyBlock opponentGlowCardBlock;

    void Awake()
    {
        playerIndicatorBlock = new MaterialPropertyBlock();
        playerGlowCardBlock = new MaterialPropertyBlock();
        opponentIndicatorBlock = new MaterialPropertyBlock();
        opponentGlowCardBlock = new MaterialPropertyBlock();

        // Blended once here, so later changes to the colours or to IndicatorGlowWhite do not reach
        // the indicators; 0 keeps the team colour and 1 gives white.
        sourcePlayerColor = Color.Lerp(PlayerIndicatorColor, Color.white, IndicatorGlowWhite);
        sourceOpponentColor = Color.Lerp(OpponentIndicatorColor, Color.white, IndicatorGlowWhite);
    }

    void OnTriggerEnter(Collider other)
    {
        // Entry is recorded even while scene.gameOn is false; only the scoring check looks at
        // gameOn.
        if (other != scene.PlayerTumbleweed && other != scene.OpponentTumbleweed)
        {
            return;
        }

        // Only the entering ball's flag is set on entry, so the other ball's pending pass is kept.
        playerInBounds |= other == scene.PlayerTumbleweed;
        opponentInBounds |= other == scene.OpponentTumbleweed;


        Vector3 locPos = transform.InverseTransformPoint(other.transform.position);
        // Mathf.Sign returns 1 for exactly 0, so a ball lying on the gate's plane counts as being
        // on the positive side.
        float direction = Mathf.Sign(locPos.z);
        if (other == scene.PlayerTumbleweed)
        {
            playerEntryDirection = direction;
        }
        else
        {
            opponentEntryDirection = direction;
        }
    }

    void OnTriggerStay(Collider other)
    {
        CheckColliderForScore(other);
    }

	void OnTriggerExit(Collider other) 
    {
        CheckColliderForScore(other);
	}

    void CheckColliderForScore(Collider other)
    {
        if (!scene.gameOn)
        {
            return;
        }

        bool playerCollides = other == scene.PlayerTumbleweed;
        bool opponentCollides = other == scene.OpponentTumbleweed;

        if (!playerCollides && !opponentCollides)
        {
            return;
        }

        Vector3 locPos = transform.InverseTransformPoint(other.transform.position);
        float direction = Mathf.Sign(locPos.z);


        // A pass needs an entry on record and the opposite sign now. The flag is cleared after
        // reporting, so one crossing reports once. A ball that backs out the way it came keeps its
        // flag and stored side until it enters again.
        if (playerInBounds && playerCollides && playerEntryDirection != direction)
        {
            scene.OnGateEntered(this, true);
            playerInBounds = false;
        }

        if (opponentInBounds && opponentCollides && opponentEntryDirection != direction)
        {
            scene.OnGateEntered(this, false);
            opponentInBounds = false;
        }
    }

    public void UpdateIndicatorLights(bool isLastPlayerGate, bool isLastOpponentGate)
    {
        // A gate that is the last gate for a side shows black on both that side's light and glow
        // card. Other gates show the whitened colour on the light and the pure colour on the glow
        // card.
        playerIndicatorBlock.SetColor("_Color", isLastPlayerGate ? Color.black : sourcePlayerColor);
        opponentIndicatorBlock.SetColor("_Color", isLastOpponentGate ? Color.black : sourceOpponentColor);

        playerGlowCardBlock.SetColor("_Color", isLastPlayerGate ? Color.black : PlayerIndicatorColor);
        opponentGlowCardBlock.SetColor("_Color", isLastOpponentGate ? Color.black : OpponentIndicatorColor);

        PlayerIndicator.SetPropertyBlock(playerIndicatorBlock);
        PlayerIndicatorGlowCard.SetPropertyBlock(playerGlowCardBlock);
        OpponentIndicator.SetPropertyBlock(opponentIndicatorBlock);
        OpponentIndicatorGlowCard.SetPropertyBlock(opponentGlowCardBlock);
    }
}
