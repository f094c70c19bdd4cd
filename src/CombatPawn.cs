/*
 * Drives one combatant in a battle. Awake caches the Animator, EquipArmor and EquipWeapon dress
 * the model and choose sword or unarmed animations, and StartPawn runs a per-frame coroutine that
 * closes in on the defender until inside hitDistance, then flips the Run/Hit animator bools.
 * Knockback, stun and slowdown arrive from outside. MakeJump sets a flag that the next
 * PawnBehaviour frame consumes through AddForce, while StartStan, SlowDownPawn and SetSpeed all
 * adjust anim.speed around the shared unitSpeed. Death reports the outcome over the network and
 * shows a BattleResult panel, and DamageEffect briefly tints a pawn's renderers.
 */
using System.Collections;
using UnityEngine;

public class CombatPawn : MonoBehaviour {

    [HideInInspector]
    public BattleResult battleResultPrefab;

    public Object[] pickupContainerPrefab;

    private Animator anim = null;
    public Animator Anim {
        get {
            return anim;
        }
        set {
            anim = value;
        }
    }

    public CombatPawn defender;

    public bool canMove = true;

    public Transform skyStartPos;
    public Transform skyEndPos;

    protected int attackHash;

    [SerializeField]
    protected Renderer helmetRenderer;
    public Renderer HelmetRenderer {
        get {
            return helmetRenderer;
        }
    }

    [SerializeField]
    protected Renderer bodyRenderer;
    public Renderer BodyRenderer {
        get {
            return bodyRenderer;
        }
    }

    [SerializeField]
    protected Transform swordSocket;
    public Transform SwordSocket {
        get {
            return swordSocket;
        }
    }

    /// <summary>
    /// DamageEffect reads these two colors from the pawn running the coroutine, not from the pawn
    /// being tinted.
    /// </summary>
    [SerializeField]
    private Color normalColor;

    [SerializeField]
    private Color damageColor;

    [Header("Neck Rotation Settings")]
    [SerializeField]
    protected Transform neckTransform;
    public Transform NeckTransform {
        get {
            return neckTransform;
        }
    }

    [Range(-90, 0)]
    [SerializeField]
    protected float yawMinLimit;
    public float YawMinLimit {
        get {
            return yawMinLimit;
        }
    }

    [Range(0, 90)]
    [SerializeField]
    protected float yawMaxLimit;
    public float YawMaxLimit {
        get {
            return yawMaxLimit;
        }
    }

    [Range(-90, 0)]
    [SerializeField]
    protected float pitchMinLimit;
    public float PitchMinLimit {
        get {
            return pitchMinLimit;
        }
    }

    [Range(0, 90)]
    [SerializeField]
    protected float pitchMaxLimit;
    public float PitchMaxLimit {
        get {
            return pitchMaxLimit;
        }
    }
    /// <summary>
    /// Built in Start with functionName set to HitEvent, the method an animation clip event would
    /// invoke.
    /// </summary>
    private AnimationEvent evt;

    /// <summary>
    /// unitSpeed stays 0 until SetSpeed runs. While it is 0, PawnBehaviour does not move the pawn,
    /// and stun or slowdown recovery restores anim.speed to 0.
    /// </summary>
    private float unitSpeed;
    private float jumpForce;
    /// <summary>
    /// EquipWeapon sets this to 2.2 when a weapon is equipped and 5.05 when unarmed.
    /// </summary>
    private float fatalityTime;

    private bool isWeaponEquiped;
    public bool IsWeaponEquiped {
        get {
            return isWeaponEquiped;
        }
    }

    private Vector3 dist;
    private float distValue;
    /// <summary>
    /// Starts at 7 and is re-rolled every two seconds into the range 6 to 7 by ChangeHitDisance,
    /// which lets the stopping distance vary during a fight.
    /// </summary>
    private float hitDistance = 7f;
    private float slowTimeAlloved = .1f;
    /// <summary>
    /// One-shot flag set by MakeJump and cleared by the PawnBehaviour frame that applies the
    /// knockback.
    /// </summary>
    public bool creteDamage;

    private float currentSlowMo;

    /// <summary>
    /// Set while SetText is shaking a bar, so StartSetText can avoid overlapping shakes.
    /// </summary>
    private bool process;

    /// <summary>
    /// Only the most recent StartPawn coroutine is kept here, so StopPawn stops that one.
    /// </summary>
    private Coroutine pawnRoutine;

    /// <summary>
    /// Subclasses that override Awake must call base, or Anim and attackHash stay unset.
    /// </summary>
    public virtual void Awake()
    {
        Anim = GetComponent<Animator>();


        attackHash = Animator.StringToHash("AttackTrigger");
    }

    public virtual void Start()
    {
        // InvokeRepeating looks the method up by its string name, so renaming ChangeHitDisance
        // silently stops the re-rolls.
        InvokeRepeating("ChangeHitDisance", 2f, 2f);

        evt = new AnimationEvent();
        evt.functionName = "HitEvent";
    }

    private void ChangeHitDisance()
    {
        hitDistance = Random.Range(6f, 7f);
    }
    
    public void ApplyArmorMaterial(ArmorType armorType, Texture texture)
    {
        ApplyArmorMaterial((int)armorType, texture);
    }

    /// <summary>
    /// Maps an armor slot index to a material slot. Index 0 goes to helmet material 0 and index 3
    /// goes to body material 3. Indexes 1 and 2 swap between body materials 0 and 1 depending on
    /// game state: in Battle, 1 goes to slot 1 and 2 goes to slot 0, and outside battle the reverse
    /// applies. Any other index is ignored.
    /// </summary>
    public void ApplyArmorMaterial(int armorType, Texture texture)
    {

        int battleHelmetIndex = 0;
        int staticHelmetIndex = 1;
        if (GameManager.Instance.State == GameState.Battle)
        {
            battleHelmetIndex = 1;
            staticHelmetIndex = 0;
        }
        switch (armorType)
        {
            case 0:
                helmetRenderer.materials[0].SetTexture("_MainTex", texture);
                break;
            case 1:
                bodyRenderer.materials[battleHelmetIndex].SetTexture("_MainTex", texture);
                break;
            case 2:
                bodyRenderer.materials[staticHelmetIndex].SetTexture("_MainTex", texture);
                break;
            case 3:
                bodyRenderer.materials[3].SetTexture("_MainTex", texture);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// The array position is the armor type passed on to ApplyArmorMaterial. Null entries and
    /// entries without a texture are skipped, and positions above 3 hit the default case.
    /// </summary>
    public void EquipArmor(BaseArmor[] armors)
    {
        for (int i = 0; i < armors.Length; i++)
        {
            if (armors[i] != null && armors[i].ArmorTexture != null)
            {
                ApplyArmorMaterial(i, armors[i].ArmorTexture);
            }
        }
    }

    public void EquipWeapon(BaseWeapon weapon)
    {
        // The prefab instance is parented to the socket and takes the socket's world position,
        // rotation and local scale.
        if (weapon != null && weapon.WeaponPrefab != null)
        {
            GameObject weaponObject = Instantiate(weapon.WeaponPrefab);
            weaponObject.transform.SetParent(swordSocket);
            weaponObject.transform.position = swordSocket.position;
            weaponObject.transform.rotation = swordSocket.rotation;
            weaponObject.transform.localScale = SwordSocket.localScale;
            isWeaponEquiped = true;
            fatalityTime = 2.2f;
        }
        else
        {
            isWeaponEquiped = false;
            fatalityTime = 5.05f;
        }
        // Both animator parameters are set on every call, including the unarmed branch.
        Anim.SetTrigger("Start");
        Anim.SetBool("isSword", isWeaponEquiped);
    }

    public void Death(CombatPawn defender, int experience, bool attackVictory)
    {
        StartCoroutine(DeathCoroutine(defender, experience, attackVictory));
    }

    /// <summary>
    /// After half a second, spawns a random number of pickups from pickupContainerPrefab in array
    /// order. Each one is placed 4 units above the defender, offset 2 to 5 units on x and z
    /// (integer Range excludes the max), scaled to 1.5 and given a Rigidbody so it falls. The
    /// defender is then destroyed immediately.
    /// </summary>
    IEnumerator DropLoot(CombatPawn defender)
    {
        yield return new WaitForSeconds(.5f);
        for (int i = 0; i < Random.Range(3, 8); i++)
        {
            Vector3 _pos = defender.transform.position + new Vector3(Random.Range(2, 6), 4, Random.Range(2, 6));
            var obj = (GameObject)Instantiate(pickupContainerPrefab[i], _pos, Quaternion.identity);
            obj.transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
            obj.AddComponent<Rigidbody>();
        }
        DestroyImmediate(defender.gameObject);
        yield return new WaitForSeconds(1);
    }

    IEnumerator DeathCoroutine(CombatPawn defender, int experience, bool attackVictory)
    {
        // Waits one frame before reporting. The result goes to the rival id held by BattlePre, and
        // the result panel only appears when a prefab is assigned.
        yield return null;
        NetworkManager.Instance.SendNotification(BattlePre.Instance.RivalID, attackVictory, experience);
        if (battleResultPrefab != null)
        {
            BattleResult obj = Instantiate(battleResultPrefab);
            obj.ShowInfo(attackVictory, experience);
        }
    }

    public void StartPawn()
    {
        pawnRoutine = StartCoroutine(PawnBehaviour());
    }

    /// <summary>
    /// Leaves the animator frozen at speed 0; it resumes only after a later SetSpeed.
    /// </summary>
    public void StopPawn()
    {
        if (pawnRoutine != null)
            StopCoroutine(pawnRoutine);
        anim.speed = 0;
    }

    /// <summary>
    /// Runs once per frame until stopped. Lerp with Time.deltaTime * unitSpeed covers a fraction of
    /// the remaining gap, so the approach slows near the target. For example, unitSpeed 2 at 60 fps
    /// covers about 3.3% per frame. Moving and knockback never happen in the same frame. canMove
    /// only blocks movement, so the Run/Hit bools keep updating during a stun.
    /// </summary>
    public IEnumerator PawnBehaviour()
    {
        anim.SetTrigger("Run");
        while (true)
        {
            if (defender != null)
            {
                dist = gameObject.transform.position - defender.transform.position;
                distValue = dist.magnitude;
                if (!creteDamage)
                {
                    if (distValue > hitDistance && canMove)
                    {
                        gameObject.transform.position = Vector3.Lerp(gameObject.transform.position, defender.transform.position, Time.deltaTime * unitSpeed);
                    }
                }
                else
                {
                    AddForce();
                    creteDamage = false;
                }
                // For example, with hitDistance 6.5, a gap of 10 keeps Run true and a gap of 6
                // switches to Hit. A gap exactly equal to hitDistance counts as Run.
                if (distValue < hitDistance)
                {
                    anim.SetBool("Run", false);
                    anim.SetBool("Hit", true);
                }
                else
                {
                    anim.SetBool("Run", true);
                    anim.SetBool("Hit", false);
                }
            }
            yield return null;
        }
    }

    public void StartStan(float stan)
    {
        StartCoroutine(Stan(stan));
    }

    /// <summary>
    /// Overlapping stuns are not tracked, so the first one to finish restores speed and movement
    /// for all of them.
    /// </summary>
    private IEnumerator Stan(float stan)
    {
        canMove = false;
        anim.speed = 0;
        yield return new WaitForSeconds(stan);
        anim.speed = unitSpeed;
        canMove = true;
    }

    public void AddForce()
    {
        if (defender != null)
        {
            // Negates the sign of the x offset so the push points away from the defender along x.
            // The pawn needs a Rigidbody.
            int direction = -(int)Mathf.Sign(defender.transform.position.x - base.transform.position.x);
            // The x and y components are each a random 0.5 to 1 times 1000 * jumpForce. With
            // jumpForce 2, each component falls between 1000 and 2000.
            gameObject.GetComponent<Rigidbody>().AddForce(new Vector3(direction * Random.Range(.5F, 1), Random.Range(.5F, 1), 0) * 1000 * jumpForce);
            creteDamage = false;

        }
    }

    private IEnumerator StopAnim()
    {
        yield return new WaitForSeconds(.2f);
        Anim.SetInteger("Hit", 0);
    }

    public bool changeColor;

    public void StartSetText(GameObject bar, float shake_intensity, float shake_decay)
    {
        if (!process)
        {
        }
    }
    
    /// <summary>
    /// Jitters a UI bar by adding random offsets of up to 0.2 * shake_intensity to the raw
    /// quaternion components, then restores the original rotation on the next frame. Intensity
    /// drops by shake_decay each frame, so intensity 1 with decay 0.25 gives four shakes.
    /// shake_decay must be positive for the loop to end.
    /// </summary>
    IEnumerator SetText(GameObject bar, float shake_intensity, float shake_decay)
    {
        process = true;
        var barRectTransform = bar.GetComponent<RectTransform>();
        if (CombatManager.Instance._battleState == BattleState.InProgress)
        {
            Vector3 originPosition = bar.transform.position;
            Quaternion originRotation = barRectTransform.rotation;

            while (shake_intensity > 0)
            {
                bar.GetComponent<RectTransform>().rotation = new Quaternion(originRotation.x + Random.Range(-shake_intensity, shake_intensity) * .2f,
                                            originRotation.y + Random.Range(-shake_intensity, shake_intensity) * .2f,
                                            originRotation.z + Random.Range(-shake_intensity, shake_intensity) * .2f,
                                            originRotation.w + Random.Range(-shake_intensity, shake_intensity) * .2f);

                shake_intensity -= shake_decay;
                yield return null;
                bar.GetComponent<RectTransform>().rotation = originRotation;
            }
            
            bar.GetComponent<RectTransform>().rotation = originRotation;
            process = false;
            yield return null;
        }
    }
    
    public virtual void Animate(bool newAnim)
    {
        if (Anim != null)
        {
            // Plays states by full path, so Walk and Idle must exist on the animator's Base Layer.
            if (newAnim)
                Anim.Play("Base Layer.Walk");
            else
                Anim.Play("Base Layer.Idle");

        }
    }

    /// <summary>
    /// x is discarded. y is clamped by the pitch limits, and z is clamped by the yaw limits and
    /// then negated. For example, with yawMaxLimit 30, a z of 50 becomes -30.
    /// </summary>
    public virtual void RotateHead(Vector3 eulerAngles)
    {
        if (NeckTransform != null)
        {
            eulerAngles.x = 0;
            eulerAngles.y = Mathf.Clamp(eulerAngles.y, PitchMinLimit, PitchMaxLimit);
            eulerAngles.z = -Mathf.Clamp(eulerAngles.z, YawMinLimit, YawMaxLimit);
            NeckTransform.localRotation = Quaternion.Euler(eulerAngles);
        }
    }

    public void StartDamageEffect(CombatPawn pawn)
    {
        StartCoroutine(DamageEffect(pawn));
    }

    public IEnumerator DamageEffect(CombatPawn pawn)
    {
        Debug.Log("DAMAGE");
        if (pawn != null)
        {
            yield return new WaitForSeconds(.5f);

            for(int i = 0; i < pawn.bodyRenderer.materials.Length; i++)
            {
                // Color.Lerp clamps t to 1, so t = 2 sets damageColor outright rather than
                // blending.
                pawn.bodyRenderer.materials[i].color = Color.Lerp(pawn.bodyRenderer.materials[i].color, damageColor, 2);
            }
            for (int i = 0; i < pawn.helmetRenderer.materials.Length; i++)
            {
                pawn.helmetRenderer.materials[i].color = Color.Lerp(pawn.helmetRenderer.materials[i].color, damageColor, 2);
            }
            yield return new WaitForSeconds(.5f);
            // Rechecked after the wait because the pawn may have been destroyed in the meantime,
            // in which case Unity's null comparison is true.
            if (pawn != null)
            {
                for (int i = 0; i < pawn.bodyRenderer.materials.Length; i++)
                {
                    pawn.bodyRenderer.materials[i].color = Color.Lerp(pawn.bodyRenderer.materials[i].color, normalColor, 2);
                }
                for (int i = 0; i < pawn.helmetRenderer.materials.Length; i++)
                {
                    pawn.helmetRenderer.materials[i].color = Color.Lerp(pawn.helmetRenderer.materials[i].color, normalColor, 2);
                }
            }
        }
        
        yield break;
    }

    /// <summary>
    /// Forwards the hit moment, triggered by the animation event of this name, to CombatManager.
    /// </summary>
    public void HitEvent()
    {
        CombatManager.Instance.HitDone(this);
    }

    public void SetSpeed(float _speed)
    {
        // The same value drives both the movement Lerp rate and the animator playback speed.
        unitSpeed = _speed;
        anim.speed = unitSpeed;
    }

    /// <summary>
    /// The push is deferred to the next PawnBehaviour frame. If that coroutine is not running, the
    /// flag just stays set.
    /// </summary>
    public void MakeJump(float _playerForce)
    {
        jumpForce = _playerForce;
        creteDamage = true;
    }
    
    public void SlowDownPawn(float _time)
    {
        // StopCoroutine by name only stops coroutines started by name, which is why StartCoroutine
        // below also uses the string. Restarting means the latest slowdown's duration wins, and
        // movement speed is unaffected. For example, unitSpeed 1.5 plays the animation at 0.5 for
        // _time seconds.
        StopCoroutine("ReturnSpeed");
        anim.speed = unitSpeed / 3;
        StartCoroutine("ReturnSpeed", _time);
    }

    private IEnumerator ReturnSpeed(float _delay)
    {
        yield return new WaitForSeconds(_delay);
        anim.speed = unitSpeed;
    }
}
