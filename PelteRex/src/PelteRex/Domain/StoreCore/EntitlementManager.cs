/*
 * Records which products a player owns and which store transactions have already been handled, all
 * in PlayerPrefs under fixed key prefixes. Granting is tracked twice: in PlayerPrefs for later
 * runs and in an in-memory set for the current session. TryMarkGranted grants once and stores the
 * order id and token that GetOrderId and GetPurchaseToken read back. Transactions are deduplicated
 * separately through IsTransactionProcessed and MarkTransactionProcessed, keyed by the token or
 * order id.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PelteRex.Domain.StoreCore
{
    public sealed class EntitlementManager
    {
        private const string GrantedPrefix = "Selvoro.Store.Granted.";
        private const string TokenPrefix = "Selvoro.Store.Token.";
        private const string OrderPrefix = "Selvoro.Store.Order.";
        private const string ProcessedPrefix = "Selvoro.Store.Processed.";

        /// <summary>
        /// Lets IsGranted answer true within the session even if the PlayerPrefs write is not yet
        /// visible.
        /// </summary>
        private readonly HashSet<string> grantedThisSession = new HashSet<string>();

        public bool IsGranted(string unifiedProductId)
        {
            if (string.IsNullOrEmpty(unifiedProductId))
                return false;

            // Either source is enough: a product counts as granted if the stored flag is 1 or it
            // was granted during this session.
            return PlayerPrefs.GetInt(GrantedPrefix + unifiedProductId, 0) == 1 ||
                   grantedThisSession.Contains(unifiedProductId);
        }

        /// <summary>
        /// Returns false both for an empty id and for a product that is already granted, so
        /// repeated calls grant only once.
        /// </summary>
        public bool TryMarkGranted(string unifiedProductId, string orderId, string purchaseToken)
        {
            if (string.IsNullOrEmpty(unifiedProductId) || IsGranted(unifiedProductId))
                return false;

            grantedThisSession.Add(unifiedProductId);
            PlayerPrefs.SetInt(GrantedPrefix + unifiedProductId, 1);
            StoreTransaction(unifiedProductId, orderId, purchaseToken);

            return true;
        }

        public void StoreTransaction(string unifiedProductId, string orderId, string purchaseToken)
        {
            if (string.IsNullOrEmpty(unifiedProductId))
                return;

            if (!string.IsNullOrEmpty(orderId))
                PlayerPrefs.SetString(OrderPrefix + unifiedProductId, orderId);

            if (!string.IsNullOrEmpty(purchaseToken))
                PlayerPrefs.SetString(TokenPrefix + unifiedProductId, purchaseToken);

            // Save runs even when neither the order id nor the token was written, which also
            // flushes the granted flag set by TryMarkGranted.
            PlayerPrefs.Save();
        }

        public bool IsTransactionProcessed(string orderId, string purchaseToken)
        {
            var key = TransactionKey(orderId, purchaseToken);
            // Without a token or order id there is no key, so the transaction is reported as not
            // processed.
            return !string.IsNullOrEmpty(key) &&
                   PlayerPrefs.GetInt(ProcessedPrefix + key, 0) == 1;
        }

        public void MarkTransactionProcessed(string orderId, string purchaseToken)
        {
            var key = TransactionKey(orderId, purchaseToken);
            if (string.IsNullOrEmpty(key))
                return;

            PlayerPrefs.SetInt(ProcessedPrefix + key, 1);
            PlayerPrefs.Save();
        }

        public string GetOrderId(string unifiedProductId)
        {
            return PlayerPrefs.GetString(OrderPrefix + unifiedProductId, string.Empty);
        }

        public string GetPurchaseToken(string unifiedProductId)
        {
            return PlayerPrefs.GetString(TokenPrefix + unifiedProductId, string.Empty);
        }

        /// <summary>
        /// Prefers the purchase token and falls back to the order id; slashes and backslashes
        /// become underscores, e.g. token "ab/cd\ef" gives key "ab_cd_ef".
        /// </summary>
        private static string TransactionKey(string orderId, string purchaseToken)
        {
            var primary = !string.IsNullOrEmpty(purchaseToken) ? purchaseToken : orderId;
            if (string.IsNullOrEmpty(primary))
                return string.Empty;

            return primary.Replace("/", "_").Replace("\\", "_");
        }
    }
}
