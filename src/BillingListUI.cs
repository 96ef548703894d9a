/*
 * Rebuilds the bill list panel from BillingManager's activeBills. It destroys every existing row,
 * then adds one BillUI row for each unpaid bill. Paid bills stay in the manager's list but get no
 * row.
 */
using UnityEngine;

public class BillingListUI : MonoBehaviour
{
    public Transform billsContainer;
    public GameObject billPrefab;

    // ✅ CALLED BY BillingManager AFTER BILLS ARE CREATED
    public void RefreshBills()
    {
        // Clear old UI
        foreach (Transform child in billsContainer)
            Destroy(child.gameObject);

        // Guards against a null list so that clearing the rows still happens before the early
        // return.
        if (BillingManager.Instance.activeBills == null)
        {
            Debug.LogError("❌ allBills LIST is null!");
            return;
        }

        foreach (Bill bill in BillingManager.Instance.activeBills)
        {
            // Paid bills remain in activeBills, so this filter is what keeps them out of the
            // panel.
            if (bill.isPaid) continue;

            GameObject obj = Instantiate(billPrefab, billsContainer);
            var ui = obj.GetComponent<BillUI>();
            ui.Setup(bill);
        }
    }
}
