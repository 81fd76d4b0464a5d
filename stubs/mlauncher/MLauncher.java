// Stand-in for the launcher (mlauncher.jar), a Java host program that is not rebuilt here. It
// writes the progress events that the bootstrapper reads, one JSON object a line on standard
// output: a VERSION event, a few TASK events with rising progress, a DISPOSE, then exits 0.
public class MLauncher {
    public static void main(String[] args) throws InterruptedException {
        System.out.println("{\"type\":\"VERSION\",\"bootstrapVersion\":null,\"launcherVersion\":\"0.0.1-stub\"}");
        for (int i = 0; i <= 4; i++) {
            System.out.println("{\"type\":\"TASK\",\"taskName\":\"stub\",\"localizedTaskName\":\"Stand-in launcher step "
                    + (i + 1) + " of 5\",\"progress\":" + (i / 4.0) + "}");
            Thread.sleep(300);
        }
        System.out.println("{\"type\":\"DISPOSE\"}");
    }
}
