/*
 * Lets the player place, select, drag, rotate and resize sticker objects on a diary object, and
 * keeps a shared list of placed-sticker records in step with them. A sticker button becomes
 * interactable when its index matches a collected coin, either live through the collect event or
 * in bulk when saved data loads, and the bulk path then respawns every stored sticker. A press
 * raycasts for a sticker collider and selects its parent, holding the left button drags it while
 * dragging is allowed, and RotateAndScale turns mouse movement into rotation and scale. Releasing
 * the press writes the selected sticker's local transform back to the record with the same id, and
 * a selection frame image mirrors the sticker's rotation and size on screen.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.InputSystem;
using System.Collections.Generic;
using Zenroro.SchoolMetaverse.Engagement;

namespace Zenroro.SchoolMetaverse.Engagement
{
    public class StickersDisplay : MonoBehaviour
    {
        [Header("Sticker Placement")]
        [SerializeField] private GameObject _stickerSelectionImage;
        [SerializeField] private Button _rotSizeButton;
        [SerializeField] private Button _deleteButton;
        [SerializeField] private List<Button> _stickerButtons = new List<Button>();
        /// <summary>
        /// Base size in pixels of the selection frame at scale 1; the frame's sizeDelta is this
        /// times the sticker's scale, so a scale of 0.5 gives a 150 by 150 frame.
        /// </summary>
        private float _bwidth = 300f;
        private float _bheight = 300f;
        [SerializeField, Space(10f)] private CollectablesSO _stickersSO;
        [SerializeField] private GameObject _diary;

        [Header("Sticker Customization")]
        [SerializeField] private float _rSpeed;
        [SerializeField] private float _sSpeed;
        /// <summary>
        /// Scale limits for RotateAndScale: x is passed to Mathf.Clamp as the upper bound and y as
        /// the lower bound.
        /// </summary>
        [SerializeField] private Vector2 _stickerSize;
        /// <summary>
        /// Working scale of the selected sticker, loaded from its transform on selection and then
        /// changed by RotateAndScale.
        /// </summary>
        private float _xscale, _yscale;

        private StickerActions _actions;
        private bool _canDrag;
        /// <summary>
        /// While true, a press on a sticker selects nothing new, dragging does not move the
        /// sticker, and a press elsewhere keeps the current selection and frame.
        /// </summary>
        private bool _isModifying;
        private GameObject _selectedSticker;

        #region Initialization 

        void Awake()
        {
            // Created in Awake because OnEnable, which enables the Selection map, runs before
            // Start.
            _actions = new StickerActions();
        }
        void OnEnable()
        {
            _actions.Selection.Enable();
        }
        void Start()
        {
            // Static event subscriptions; OnDestroy removes them so the events stop calling into a
            // destroyed component.
            CoinsCollector.OnCollect += EnableSticker;
            CoinSpawner.OnDataLoad += PrepareInventory;

            _actions.Selection.Select.performed += SelectSticker;
            _actions.Selection.Select.canceled += ModifyStickerData;

            for (int i = 0; i < _stickerButtons.Count; i++)
            {
                // Local copy of i so each listener captures its own index rather than the shared
                // loop variable.
                var buttonIndex = i;
                _stickerButtons[i].onClick.AddListener(() => SpawnNewDecal(buttonIndex));
            }
        }
        void Update()
        {
            // Dragging happens only while the left mouse button is held and a press on a sticker
            // has set _canDrag.
            if (IsTouching() && _canDrag)
            {
                DragSticker();
            }
        }
        void OnDisable()
        {
            _actions.Selection.Disable();
        }
        void OnDestroy()
        {
            CoinsCollector.OnCollect -= EnableSticker;
            CoinSpawner.OnDataLoad -= PrepareInventory;
            
            _actions.Selection.Select.performed -= SelectSticker;
            _actions.Selection.Select.canceled -= ModifyStickerData;
        }

        private void EnableSticker(int value)
        {
            // value is used directly as an index into _stickerButtons, so it must lie inside that
            // list.
            _stickerButtons[value].interactable = true;
        }

        private void PrepareInventory(List<TrackedCoins> _tracked)
        {
            // Entry i of the tracked list maps to sticker button i; only collected entries enable
            // their button.
            for (int i = 0; i < _tracked.Count; i++)
            {
                if (_tracked[i].collected)
                {
                    EnableSticker(i);
                }
            }
            // After the buttons are set, every stored sticker record is rebuilt under the diary.
            SpawnFromData();
        }

        private void SpawnNewDecal(int index)
        {
            var sticker = Instantiate(_stickersSO.stickers[index], _diary.transform);
            // New stickers start at a fixed local offset on the diary with no rotation, and their
            // record is built from these values.
            sticker.transform.localPosition = new Vector3(-0.1f, 0f, -0.03f);
            sticker.transform.localEulerAngles = Vector3.zero;
            NewStickerData(sticker, index);
        }

        public void SetInteractionState(bool value)
        {
            _isModifying = value;
        }
        public void SetDragState(bool value)
        {
            _canDrag = value;
        }
        #endregion
        /// <summary>
        /// Horizontal mouse movement rotates the selected sticker and its frame, vertical movement
        /// scales them; dragging is turned off so the sticker is not moved at the same time.
        /// </summary>
        public void RotateAndScale()
        {
            if (_canDrag)
            {
                _canDrag = false;
            }
            if (InputDelta().x != 0)
            {
                // Degrees this frame, for example delta.x 10, _rSpeed 5 and deltaTime 0.02 give 1
                // degree about the z axis.
                float rotation = InputDelta().x * _rSpeed * Time.deltaTime;
                _selectedSticker.transform.Rotate(Vector3.forward, rotation);
                _stickerSelectionImage.transform.Rotate(Vector3.forward, rotation);
            }
            if (InputDelta().y != 0)
            {
                // Upward movement shrinks and downward movement grows, both axes equally; for
                // example scale 1, delta.y 10, _sSpeed 2 and deltaTime 0.02 give 0.6 before the
                // clamp into the _stickerSize range.
                _xscale -= InputDelta().y * _sSpeed * Time.deltaTime;
                _yscale -= InputDelta().y * _sSpeed * Time.deltaTime;
                _xscale = Mathf.Clamp(_xscale, _stickerSize.y, _stickerSize.x);
                _yscale = Mathf.Clamp(_yscale, _stickerSize.y, _stickerSize.x);

                _selectedSticker.transform.localScale = new Vector3(_xscale, _yscale, _selectedSticker.transform.localScale.z);
                // The frame size follows the new scale using the same base width and height as on
                // selection.
                _stickerSelectionImage.GetComponent<RectTransform>().sizeDelta = new Vector2(_bwidth * _xscale, _bheight * _yscale);
            }
        }

        #region Position Stickers

        private void SelectSticker(InputAction.CallbackContext obj)
        {
            // Ray from the main camera through the pointer, up to 100 units; a press that hits
            // nothing leaves the selection unchanged.
            if (Physics.Raycast(Camera.main.ScreenPointToRay(InputPosition()), out RaycastHit hit, 100f))
            {
                if (hit.collider.gameObject.GetComponent<StickerBehaviour>())
                {
                    if (_isModifying)
                    {
                        return;
                    }
                    _canDrag = true;
                    // The hit collider sits on a child, so the parent is the object that is moved,
                    // rotated and scaled.
                    _selectedSticker = hit.collider.gameObject.transform.parent.gameObject;


                    _selectedSticker.SetActive(false);
                    _selectedSticker.SetActive(true);

                    _stickerSelectionImage.SetActive(_canDrag);
                    _xscale = _selectedSticker.transform.localScale.x;
                    _yscale = _selectedSticker.transform.localScale.y;


                    // The frame takes the sticker's world z rotation and a size scaled from its
                    // current local scale.
                    _stickerSelectionImage.transform.eulerAngles = new Vector3(0f, 0f, _selectedSticker.transform.eulerAngles.z);
                    _stickerSelectionImage.GetComponent<RectTransform>().sizeDelta = new Vector2(_bwidth * _xscale, _bheight * _yscale);
                } else
                {
                    // A hit on anything other than a sticker always ends dragging, but only clears
                    // the selection and hides the frame when not modifying.
                    _canDrag = false;
                    if (_isModifying)
                    {
                        return;
                    }
                    _selectedSticker = null;
                    _stickerSelectionImage.SetActive(_canDrag);
                }
            }
        }
        private void DragSticker()
        {
            // The sticker keeps moving only while the pointer ray still hits a collider with
            // StickerBehaviour, which need not belong to the selected sticker.
            if (Physics.Raycast(Camera.main.ScreenPointToRay(InputPosition()), out RaycastHit hit, 100f))
            {
                if (hit.collider.gameObject.GetComponent<StickerBehaviour>())
                {
                    if (_selectedSticker && !_isModifying)
                    {
                        _selectedSticker.transform.position = Position(_selectedSticker.transform);
                        // The frame is placed at the sticker's screen position so it follows in
                        // screen space.
                        _stickerSelectionImage.transform.position = Camera.main.WorldToScreenPoint(_selectedSticker.transform.position);
                    }
                }
            }
        }
        private Vector3 Position(Transform _stickerPos)
        {
            // Keeps the sticker's current depth from the camera, so it moves in a plane parallel
            // to the screen at that depth.
            Vector3 pos = new Vector3(InputPosition().x, InputPosition().y, Camera.main.WorldToScreenPoint(_stickerPos.position).z);

            return Camera.main.ScreenToWorldPoint(pos);
        }
        /// <summary>
        /// Position, delta and press state all come from the mouse.
        /// </summary>
        private Vector2 InputPosition()
        {
            return Mouse.current.position.ReadValue();
        }
        private Vector2 InputDelta()
        {
            return Mouse.current.delta.ReadValue();
        }
        private bool IsTouching()
        {
            return Mouse.current.leftButton.isPressed;
        }
        #endregion
        #region Stickers Data Handling
        private void NewStickerData(GameObject sticker, int index)
        {
            PlacedSticker _placedSticker = new PlacedSticker();
            // The record is added before its id is set, so the id is its index in the list at that
            // moment.
            CoinSpawner.stickerData.placed_stickers.Add(_placedSticker);

            _placedSticker.sticker_id = CoinSpawner.stickerData.placed_stickers.IndexOf(_placedSticker);
            _placedSticker.sticker_type = index;
            _placedSticker.rotation = sticker.transform.localEulerAngles.z;
            _placedSticker.x_pos = sticker.transform.localPosition.x;
            _placedSticker.y_pos = sticker.transform.localPosition.y;
            _placedSticker.z_pos = sticker.transform.localPosition.z;
            // Only the x scale is saved as size; SpawnFromData applies it to both x and y.
            _placedSticker.size = sticker.transform.localScale.x;

            sticker.GetComponentInChildren<StickerBehaviour>().id = _placedSticker.sticker_id;
        }
        private void ModifyStickerData(InputAction.CallbackContext obj)
        {
            // On release, each record whose id equals the selected sticker's id gets its local
            // rotation, position and scale; with nothing selected no record changes.
            foreach (PlacedSticker _placedSticker in CoinSpawner.stickerData.placed_stickers)
            {
                if (_selectedSticker && _selectedSticker.GetComponentInChildren<StickerBehaviour>().id == _placedSticker.sticker_id)
                {
                    _placedSticker.rotation = _selectedSticker.transform.localEulerAngles.z;
                    _placedSticker.x_pos = _selectedSticker.transform.localPosition.x;
                    _placedSticker.y_pos = _selectedSticker.transform.localPosition.y;
                    _placedSticker.z_pos = _selectedSticker.transform.localPosition.z;
                    _placedSticker.size = _selectedSticker.transform.localScale.x;
                }
            }
        }

        private void SpawnFromData()
        {
            foreach (PlacedSticker _placedSticker in CoinSpawner.stickerData.placed_stickers)
            {
                // sticker_type indexes the prefab list, the same index as the button that first
                // spawned this sticker.
                var sticker = Instantiate(_stickersSO.stickers[_placedSticker.sticker_type], _diary.transform);
                sticker.transform.localPosition = new Vector3(_placedSticker.x_pos, _placedSticker.y_pos, _placedSticker.z_pos);
                sticker.transform.localEulerAngles = new Vector3(0f, 0f, _placedSticker.rotation);
                sticker.transform.localScale = new Vector3(_placedSticker.size, _placedSticker.size, sticker.transform.localScale.z);

                // Restoring the id lets ModifyStickerData find this record when the sticker is
                // edited later.
                sticker.GetComponentInChildren<StickerBehaviour>().id = _placedSticker.sticker_id;
            }
        }
        #endregion
    }
}
