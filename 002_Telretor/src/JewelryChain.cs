using UnityEngine;

// This class represents a single chain of atomic parts
// The chain is stored from end (terminating) to end
public class JewelryChain : PartChain {
    public JewelryChain(BotControl bot, GameObject splinePrefab) : base (bot, splinePrefab){ }

    public void ForceChainLeftToRight() {
        if (!IsChainLeftToRight())
            ReverseChain();
    }

    private bool IsChainLeftToRight() {
        if (partChain.Count <= 1)
            return true;

        int index = partChain.Count / 2;

        Vector3 partPosition = partChain[index].GetPosition();
        Vector3 targetPosition = CalculatePartPreviousConnectorPosition(index);

        Vector3 direction = (targetPosition - partPosition).normalized;

        return Vector3.Dot(botControl.transform.right, direction) < 0;
    }
}
