namespace JavaLauncher.DTO {
    /// <summary>
    /// Marks a type that JsonUtil may load and save.
    /// </summary>
    public interface Jsonable {
    }
}
