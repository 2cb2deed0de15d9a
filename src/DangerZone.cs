/*
 * Tracks each collider inside this trigger zone, rewards the player for getting past one, and
 * slows time while enough of them are present. OnTriggerEnter and OnTriggerExit add and remove
 * entries in the shared list and counter. The QueryObjects coroutine, started by Init, reads that
 * list every frame to award dodges and to drive Time.timeScale and the camera field of view. Init
 * must run before any trigger fires, since it creates the list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class DangerZone : MonoBehaviour
{
    /// <summary>
    /// Record for one collider. bonus turns true once the side check has passed for that collider,
    /// so a reward is started at most once per collider.
    /// </summary>
    public class ColliderGroup
    {
        public Collider collider;
        public Collider rangeDetector;
        public bool bonus;
    }

    public int maxShurikens = 3;
    public int colliderCount = 0;
    public float bulletTimeLength = 2f;
    public float dodgeComboGaugeValue = 10f;

    public Action onShurikenEntryDangerZone;
    public Action onShurikenExitDangerZone;

    List<ColliderGroup> _collider;
    bool _inBulletTime = false;
    bool _paused = false;
    /// <summary>
    /// Bullet-time budget in seconds, clamped to [-bulletTimeLength, 1]. A positive value lets slow
    /// motion start; a negative value acts as a cooldown.
    /// </summary>
    float _bulletTime = 1f;
    Player _player;
    GameManager _gameManager;
    float _originFov;

    public void Init(GameManager gameManager)
    {
        _paused = false;
        _bulletTime = 1f;
        _inBulletTime = false;
        _collider = new List<ColliderGroup>();
        _gameManager = gameManager;
        _player = _gameManager.Player;
        _gameManager.GameFlow.OnPause += (paused) => _paused = paused;
        _originFov = _gameManager.camera.fieldOfView;

        StartCoroutine(QueryObjects());
    }

    public void Reset()
    {
        _inBulletTime = false;
        _bulletTime = 1f;
        _collider.Clear();
        Time.timeScale = 1f;
        Camera.main.fieldOfView = _originFov;
    }

    void OnTriggerEnter(Collider col)
    {
        // Each entering collider gets a probe object on the detector layer, attached to it and
        // pushed 5 units along its local forward axis. The probe's callbacks are left empty.
        GameObject empty = new GameObject("direct");
        empty.layer = LayerMask.NameToLayer("Detector Range");
        RangeDetector detector = empty.AddComponent<RangeDetector>();
        detector.OnCollisionCourse = () =>
        {
        };
        detector.OffCollisionCourse = () =>
        {
        };
        GameUtil.Attach(col.gameObject, empty);
        empty.transform.Translate(0, 0, 5, Space.Self);
        var group = new ColliderGroup { collider = col, rangeDetector = empty.collider };

        _collider.Add(group);

        colliderCount++;


        if (onShurikenEntryDangerZone != null)
            onShurikenEntryDangerZone.Invoke();
    }

    void OnTriggerExit(Collider col)
    {
        foreach (var group in _collider)
        {
            if (group.collider == col)
            {
                colliderCount--;
                // Break right after Remove, because continuing to enumerate a List after changing
                // it throws.
                _collider.Remove(group);

                if (!_gameManager.Timeline.levelDefinition.isTutorial)
                {
                    _gameManager.Achievements.AddProgressGroup("EV", 1);
                }

                if(onShurikenExitDangerZone != null)
                    onShurikenExitDangerZone.Invoke();

                break;
            }
        }
    }

    IEnumerator WaitForCollision(Collider collider)
    {
        // The reward waits 0.1 scaled seconds and is dropped if the player became invincible or
        // the collider was destroyed in the meantime.
        yield return new WaitForSeconds(0.1f);

        if(!_gameManager.Player.invincible && collider != null)
        {
            _gameManager.ParticleManager.CreateEffect(ParticleManager.ParticleType.PlayerGetBonusPoint,
                collider.transform.position,
                Quaternion.identity);

            _gameManager.ScoreTracker.AddDodgeScore(collider.transform.position);
        }
    }

    IEnumerator QueryObjects()
    {
        var cam = Camera.main;

        while (true)
        {
            while (_paused || Time.timeScale == 0f)
            {
                yield return null;
            }

            // Drops at most one destroyed collider per frame. The break is needed because the list
            // changed during enumeration.
            foreach (var col in _collider)
            {
                if (col.collider == null)
                {
                    colliderCount--;
                    _collider.Remove(col);
                    break;
                }
            }

            var playerPos = _player.transform.position;
            foreach (var col in _collider)
            {
                if (col.collider == null ) continue;
                if (!col.bonus)
                {
                    var colPos = col.collider.transform.position;
                    var colForward = col.collider.transform.right;
                    colForward.y = 0;

                    var targetVec = playerPos - colPos;
                    targetVec.y = 0;

                    // The sign of the cross product's y component tells which side of the
                    // collider's flattened right axis the player is on. With right (1,0,0) and the
                    // player at offset (0,0,-2), y is -2, so the branch runs.
                    var yMag = Vector3.Cross(targetVec, colForward).y;

                    if (yMag < 0)
                    {
                        if (Vector3.Distance(playerPos, colPos) < 5f)
                        {
                            StartCoroutine(WaitForCollision(col.collider));
                        }

                        col.bonus = true;
                    }
                }
            }

            if (_collider.Count >= maxShurikens && _bulletTime > 0 && !_player.invincible)
            {
                // TB progress is counted only on the frame bullet time starts, and never in
                // tutorials.
                if (!_inBulletTime)
                {
                    if (!_gameManager.Timeline.levelDefinition.isTutorial)
                    {
                        _gameManager.Achievements.AddProgressGroup("TB", 1);
                    }
                }

                // Dividing scaled deltaTime by timeScale recovers roughly the unscaled frame time,
                // so the blend toward 0.25 speed and a 45 degree FOV moves at the same real-time
                // pace. At 60 fps the factor is about 0.17.
                Time.timeScale = Mathf.Lerp(Time.timeScale, 0.25f, (Time.deltaTime / Time.timeScale) * 10f);

                _inBulletTime = true;
                cam.fieldOfView = Mathf.Lerp(cam.fieldOfView, 45f, (Time.deltaTime / Time.timeScale) * 10f);

            }


            if (_inBulletTime)
            {
                _bulletTime -= Time.deltaTime;
                if (_bulletTime < 0)
                {
                    // When the budget runs out it jumps to -bulletTimeLength. With the default of
                    // 2, about 1 second of slow motion is followed by 2 scaled seconds before slow
                    // motion can start again.
                    _bulletTime = -bulletTimeLength;
                }
            }
            else
            {
                _bulletTime += Time.deltaTime;
            }


            // Time returns to normal once the zone is empty or the budget is spent, even if
            // colliders are still inside.
            if ((_collider.Count > 0 && _bulletTime < 0)
                || _collider.Count == 0)
            {
                Time.timeScale = Mathf.Lerp(Time.timeScale, 1f, (Time.deltaTime / Time.timeScale) * 10f);
					

                _inBulletTime = false;
                cam.fieldOfView = Mathf.Lerp(cam.fieldOfView, _originFov, (Time.deltaTime / Time.timeScale) * 10f);
            }

            _bulletTime = Mathf.Clamp(_bulletTime, -bulletTimeLength, 1f);
            yield return new WaitForEndOfFrame();
        }
    }
}
