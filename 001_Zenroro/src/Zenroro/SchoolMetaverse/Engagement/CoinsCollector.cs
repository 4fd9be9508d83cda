/*
 * Collects coins on trigger contact: when a collider carrying a Coin enters, its index leaves the
 * pending list, it is marked collected in CoinSpawner.stickerData, OnCollect and AskPost are
 * raised so listeners react and the data is saved, and the coin object is destroyed.
 */
using System;
using UnityEngine;

namespace Zenroro.SchoolMetaverse.Engagement
{
    public class CoinsCollector : MonoBehaviour
    {
        private void OnTriggerEnter(Collider other)
        {
            if (!other.GetComponent<Coin>())
                return;

            Coin coin = other.GetComponent<Coin>();

            for (int i = 0; i < CoinSpawner.stickerData.coins_to_collect.Count; i++)
            {
                if (CoinSpawner.stickerData.coins_to_collect[i].coin == coin.index)
                {
                    CoinSpawner.stickerData.coins_to_collect.Remove(CoinSpawner.stickerData.coins_to_collect[i]);
                }
            }

            // coin.index must be a valid index into tracked_coins.
            CoinSpawner.stickerData.tracked_coins[coin.index].collected = true;

            OnCollect?.Invoke(coin.index);
            AskPost?.Invoke();

            Destroy(other.gameObject);
        }

        public static event Action AskPost;
        public static event Action<int> OnCollect;
    }
}
