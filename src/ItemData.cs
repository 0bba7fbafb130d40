/*
 * A serializable snapshot of a dropped item or projectile at its x/z position. Plain entities
 * store their resource package, while projectiles store their debuff effect type and duration.
 * GetInitiatedItemsData builds one snapshot per entity, choosing the constructor by isProjectile.
 */
using System.Collections.Generic;

[System.Serializable]
public class ItemData
{   
    public bool isProjectile;
    
    public ResourcePackage resourcePackage;
    public DebuffEffectType projectileEffectType;
    public float projectileEffectTime;

    public float x, z;

    public static IEnumerable<ItemData> GetInitiatedItemsData(IEnumerable<EntityBase> entites)
    {
        List<ItemData> itemsData = new List<ItemData>();

        foreach (EntityBase entity in entites)
        {
            if (entity.isProjectile)
            {
                // The Item-typed argument selects the projectile constructor below rather than the
                // EntityBase one.
                itemsData.Add(new ItemData(entity as Item));
                continue;
            }

            itemsData.Add(new ItemData(entity));
        }

        return itemsData;
    }
    
    public ItemData(EntityBase entityBase)
    {
        isProjectile = false;

        resourcePackage = entityBase.resourcePackage;

        // Only the horizontal position is saved; the height is not stored.
        x = entityBase.transform.position.x;
        z = entityBase.transform.position.z;
    }

    public ItemData(Item item)
    {
        isProjectile = true;

        projectileEffectType = item.projectileEffectType;
        projectileEffectTime = item.projectileEffectTime;

        x = item.transform.position.x;
        z = item.transform.position.z;
    }
}
