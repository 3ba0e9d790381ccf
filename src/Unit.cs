/*
 * Stores a battle participant's name, key, level, damage and HP, and plays attack, hurt and death
 * animations through Animator triggers. HP is capped at maxHP when healed but can fall below zero,
 * and TakeDamage only reports death, leaving the caller to act on it.
 */
using UnityEngine;

public class Unit : MonoBehaviour
{
    public string unitName;
    public string unitIndex;
    public int unitLevel;

    public int damage;

    public int maxHP;
    public int currentHP;

    Animator animator;
    // Start is called before the first frame update
    void Start()
    {
        // Until Start has run, animator is null and the Play methods cannot be used.
        animator = GetComponent<Animator>();
    }

    public bool TakeDamage(int dmg)
    {
        currentHP -= dmg;
        if(currentHP <= 0)
        {
            return true;
        }
        return false;
    }

    public void Heal(int amount)
    {
        currentHP += amount;
        if(currentHP > maxHP)
        {
            currentHP = maxHP;
        }
    }

    public void PlayAttackAnimation()
    {
        animator.SetTrigger("Attack");
    }

    public void PlayDeadAnimation()
    {
        animator.SetTrigger("Dead");
    }

    public void PlayInjuredAnimation()
    {
        animator.SetTrigger("Hurt");
    }

    public void RemoveCorpse()
    {
        Destroy(gameObject);
    }
}
