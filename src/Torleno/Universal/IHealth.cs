/*
 * Interface for any object that takes integer damage through TakeDamage.
 */
namespace Torleno.Universal {
    public interface IHealth
    {
        public void TakeDamage(int damage);
    }
}
