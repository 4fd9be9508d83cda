using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenroro.OnDemand.Runtime.Components;
using Zenroro.OnDemand.Runtime.Data;

namespace Zenroro.OnDemand.Runtime.UI
{
	/// <summary>
	/// Lists the database with one button per item; a click hands the item to the target keeper.
	/// </summary>
	public class DatabaseUi : MonoBehaviour
	{
		[Header("References")]
		[SerializeField] private Button m_buttonPrefab = null;
		[SerializeField] private Transform m_content = null;

		private readonly List<Button> _buttons = new List<Button>();
		private MediaKeeperInstance _target = null;
		private bool _locked = false;

		public void SetTarget(MediaKeeperInstance target) => _target = target;

		/// <summary>
		/// Replaces the listed buttons; new ones follow the current lock.
		/// </summary>
		public void SetItems(IEnumerable<MediaInfo> items)
		{
			foreach (var button in _buttons) Destroy(button.gameObject);
			_buttons.Clear();

			foreach (var item in items)
			{
				var button = Instantiate(m_buttonPrefab, m_content);
				button.GetComponentInChildren<TMP_Text>().text = item.Title;
				button.interactable = !_locked;
				button.onClick.AddListener(() => _target.DoAction(item));
				_buttons.Add(button);
			}
		}

		public void Lock() => SetLocked(true);
		public void Unlock() => SetLocked(false);

		private void SetLocked(bool locked)
		{
			_locked = locked;
			foreach (var button in _buttons) button.interactable = !locked;
		}
	}
}
