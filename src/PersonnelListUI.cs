/*
 * Keeps a list of worker cards in step with the roster: while enabled it listens to
 * PersonnelManager.OnPersonnelChanged, and each time that fires it destroys the old cards and
 * instantiates one card per non-null person.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PersonnelListUI : MonoBehaviour
{
    [Header("UI References")]
    public Transform contentParent;
    public GameObject workerCardPrefab;

    private void OnEnable()
    {
        // Subscribes only if the manager exists when this enables; otherwise the list waits for
        // the next enable.
        if (PersonnelManager.Instance != null)
            PersonnelManager.Instance.OnPersonnelChanged += PopulatePersonnelCards;
    }

    private void OnDisable()
    {
        if (PersonnelManager.Instance != null)
            PersonnelManager.Instance.OnPersonnelChanged -= PopulatePersonnelCards;
    }

    public void PopulatePersonnelCards()
    {
        foreach (Transform child in contentParent)
            Destroy(child.gameObject);

        var personnel = PersonnelManager.Instance.allPersonnel;
        if (personnel == null)
            return;

        foreach (var worker in personnel)
        {
            if (worker == null)
                continue;

            GameObject card = Instantiate(workerCardPrefab, contentParent);
            var cardUI = card.GetComponent<WorkerCardUI>();
            cardUI.Setup(worker);
        }
    }
}
