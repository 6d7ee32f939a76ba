using System;
using System.Linq;
using UnityEngine;

public class AllMusic : MonoBehaviour
{
    public Music[] Musics;
    private Music[] _randomList;
    private int _currentIndex = 0;

    /// <summary>
    /// Valid only after GenerateRandomList has run.
    /// </summary>
    public Music CurrentMusic => _randomList[_currentIndex];

    public void GenerateRandomList()
    {
        var rand = new System.Random();
        _randomList = Musics.OrderBy(c => rand.Next()).ToArray();
        print("New random");
        _currentIndex = 0;
    }

    public Music Next()
    {
        var current = _randomList[_currentIndex];
        _currentIndex = ++_currentIndex % _randomList.Count();
        if (_currentIndex == 0)
        {
            GenerateRandomList();
            // After a reshuffle, skip the first song if it is the one just played, avoiding a
            // back-to-back repeat, unless it is the only song.
            if (_randomList.Length > 1 && _randomList[_currentIndex] == current)
            {
                _currentIndex++;
            }
        }

        return _randomList[_currentIndex];
    }
}
