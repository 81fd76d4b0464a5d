namespace JavaLauncher.DTO {
    /// <summary>
    /// Checked by JsonUtil after loading and before saving; throws when the object is invalid.
    /// </summary>
    public interface ValidatableJson {
        void Validate();
    }
}
