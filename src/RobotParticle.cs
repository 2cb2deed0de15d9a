/*
 * Creates one stopped particle system on each named bone of this object's hierarchy. ActiveEffect
 * then plays or stops them all together, which requires Init to have run first.
 */
using UnityEngine;

[RequireComponent(typeof(Player))]
public class RobotParticle : MonoBehaviour
{
    public ParticleSystem particlePrefab;
    public string[] attachBoneNames;
    public bool[] foot;
    public float particleOffset = 0.5f;

    protected ParticleSystem[] _generatedParticles;

    public void Init()
    {
        _generatedParticles = new ParticleSystem[attachBoneNames.Length];


        int i = 0;
        foreach (var name in attachBoneNames)
        {
            Transform obj = GameUtil.GetFirstChild(this.transform, name);
            ParticleSystem part = Instantiate(particlePrefab) as ParticleSystem;
            part.transform.parent = obj;
            // foot[i] picks the side. With the default offset, true gives local y +0.5 and 90
            // degrees about x, while false gives -0.5 and 270 degrees. foot needs at least as many
            // entries as attachBoneNames.
            part.transform.localPosition = new Vector3(0, foot[i] ? particleOffset : -particleOffset, 0);
            part.transform.localRotation = Quaternion.AngleAxis(foot[i] ? 90 : 270, Vector3.right);
            part.transform.localScale = new Vector3(1,1,1);
            part.Stop();
            _generatedParticles[i++] = part;
        }
    }

    public void ActiveEffect(bool active)
    {
        foreach (var part in _generatedParticles)
        {
            if (active)
            {
                part.Play();
            }
            else
            {
                part.Stop();
            }
        }
    }
}
