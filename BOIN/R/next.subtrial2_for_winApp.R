# The application's own R script, shipped in <AppHome>\R\ and sourced by BOINtrialConductor for
# the MTD contour (waterfall) design: next.subtrial2() picks the subtrial that follows subtrial s
# (row s: drug A at level s). Used by next.comb2_for_winAPP(); elim marks the eliminated doses.
next.subtrial2 <- function(target, npts, ntox, s, elim)
{
    # Row s's MTD column k: pool-adjacent-violators estimates of (y+0.05)/(n+0.1) over the row's
    # treated doses, the one nearest the target among those not eliminated (ties as select.mtd.comb).
    cols <- which(npts[s, ] > 0)
    if (all(elim[s, cols])) return(list(k = 0, dose = NULL))
    est <- (ntox[s, cols] + 0.05) / (npts[s, cols] + 0.1); w <- npts[s, cols]; size <- rep(1, length(cols))
    i <- 1
    while (i < length(est)) {
        if (est[i] <= est[i + 1]) { i <- i + 1; next }
        est[i] <- (est[i] * w[i] + est[i + 1] * w[i + 1]) / (w[i] + w[i + 1])
        w[i] <- w[i] + w[i + 1]; size[i] <- size[i] + size[i + 1]
        est <- est[-(i + 1)]; w <- w[-(i + 1)]; size <- size[-(i + 1)]; i <- max(i - 1, 1)
    }
    fit <- rep(est, size)
    d <- abs(fit - target); d[elim[s, cols]] <- Inf
    tied <- which(d <= min(d) + 1e-10)
    k <- cols[if (fit[tied[1]] < target) max(tied) else min(tied)]

    # Subtrial s+1 runs over drug B levels 1..k; adding a level of drug A, it starts one drug B
    # level below k, at the highest dose there not eliminated.
    b <- max(k - 1, 1)
    while (b >= 1 && elim[s + 1, b]) b <- b - 1
    list(k = k, dose = if (b >= 1) c(s + 1, b))
}
