using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds the money of accepted market sales until it is due: each day counts every payment down,
/// and a payment whose days run out goes to PlayerManager.AddMoney. A row per payment shows the
/// progress when the scene gives a row prefab.
/// </summary>
public class DelayedPaymentManager : MonoBehaviour, ISimulatable
{
    public static DelayedPaymentManager Instance { get; private set; }

    [Header("Payment Rows (optional)")]
    // The row prefab's root holds a Slider; a TMP_Text sits in its children.
    [SerializeField] private Transform paymentListContainer;
    [SerializeField] private GameObject paymentRowPrefab;

    // The save reads and writes these fields by name; a restored payment has no row.
    private class PendingPayment
    {
        public int amount;
        public int daysRemaining;
        public int originalDelay;
        public string source;
        public Slider slider;
        public TMP_Text label;
    }

    private List<PendingPayment> pendingPayments = new List<PendingPayment>();

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        GameTimeManager.Instance.RegisterSimulatable(this);
    }

    public void AddPayment(int amount, int delayDays, string source)
    {
        PendingPayment payment = new PendingPayment
        {
            amount = amount,
            daysRemaining = delayDays,
            originalDelay = delayDays,
            source = source
        };

        if (paymentListContainer != null && paymentRowPrefab != null)
        {
            GameObject row = Instantiate(paymentRowPrefab, paymentListContainer);
            payment.slider = row.GetComponent<Slider>();
            payment.label = row.GetComponentInChildren<TMP_Text>(true);
        }

        pendingPayments.Add(payment);
        UpdateRow(payment);
    }

    public void SimulateDay()
    {
        foreach (PendingPayment payment in new List<PendingPayment>(pendingPayments))
        {
            payment.daysRemaining--;
            if (payment.daysRemaining > 0)
            {
                UpdateRow(payment);
                continue;
            }

            PlayerManager.Instance.AddMoney(payment.amount);
            PromptsManager.Instance?.CreateNewPrompt($"Received {payment.amount:N0} coins from {payment.source}.");
            if (payment.slider != null) Destroy(payment.slider.gameObject);
            pendingPayments.Remove(payment);
        }
    }

    private void UpdateRow(PendingPayment payment)
    {
        if (payment.slider != null)
        {
            payment.slider.maxValue = payment.originalDelay;
            payment.slider.value = payment.originalDelay - payment.daysRemaining;
        }

        if (payment.label != null)
        {
            payment.label.text = $"{payment.source}: {payment.amount:N0} coins in {payment.daysRemaining} days";
        }
    }
}
