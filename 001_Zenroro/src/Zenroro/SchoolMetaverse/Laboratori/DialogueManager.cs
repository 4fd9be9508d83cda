using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;

namespace Zenroro.SchoolMetaverse.Laboratori
{
    public class DialogueManager
    {
        static float textSpeed = 0.03f;
        static char current;
        /// <summary>
        /// Displays a string message inside the specific TMP_Text reference, and plays the corresponding audio sample of the desired message.
        /// </summary>
        /// <param name="_messageList">List of received messages</param>
        /// <param name="_stageType">Determines to which message to display</param>
        /// <param name="_text">Reference of the text to display the message</param>
        /// <param name="_audioSource">The source to play the audio pointing at the message</param>
        /// <param name="_map">The dictionary containing the char map to their audio sample</param>
        public async static Task DisplayText(List<Message> _messageList, int _stageType, TMP_Text _text, AudioSource _audioSource, CharMap _map, System.Threading.CancellationTokenSource _source, System.Threading.CancellationToken _token)
        {
            // If _stageType is past the end of the list, the pitch is reset and nothing is shown.
            if (_messageList.Count - 1 < _stageType)
            {
                _audioSource.pitch = 1;
                return;
            }
            // The extra step lets the last pass show the whole message. The first pass shows an
            // empty string.
            for (int i = 0; i < _messageList[_stageType].message.Length + 1; i++)
            {
                if (_token.IsCancellationRequested)
                {
                    _source.Dispose();
                    return;
                }
                _text.text = _messageList[_stageType].message.Substring(0, i);

                if (_text.text.Length > 0)
                {
                    current = _text.text[_text.text.Length - 1];
                    // A sound plays only on letters at even text lengths, which is about every
                    // second letter. Lowercase letters must be keys in mappedInfo or the lookup
                    // throws.
                    if (_text.text.Length % 2 == 0 && char.IsLetter(current))
                    {
                        int index = _map.mappedInfo.Values.ToList().IndexOf(_map.mappedInfo[char.ToLower(current)]);
                        _audioSource.pitch = _map.DialogueChars[index].Pitch;
                        _audioSource.PlayOneShot(_map.mappedInfo[char.ToLower(current)]);
                    }
                }
                // Awaiting a WaitForSeconds needs an awaiter extension for that type. Each letter
                // waits 0.03 seconds, so a 100-character message takes about 3 seconds.
                await new WaitForSeconds(textSpeed);
            }  
        }
    }
}
